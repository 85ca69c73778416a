/*
 * Enumerations for army status, battle side, battle stage and battle strategy. Every member has an
 * explicit value, so declaration order does not matter. Each strategy member carries a Description
 * attribute holding its display text.
 */
namespace Game.Logic
{
    using System.ComponentModel;

    /// <summary>
    /// No member is 0, so an unset ArmyStatus field matches no named status.
    /// </summary>
    public enum ArmyStatus
    {
        Active = 1,
        Captured = 3,
        Dead = 5,
        Dismiss = 4,
        Flee = 2
    }

    public enum BattleSide
    {
        Attack = 2,
        Defence = 1,
        None = 0
    }

    public enum BattleStage
    {
        AttackTurn = 2,
        Deployment = 1,
        DefenceTurn = 3,
        End = 5,
        Finalize = 4
    }

    /// <summary>
    /// None is 0, which is also the value of an unset BattleStrategy field.
    /// </summary>
    public enum BattleStrategy
    {
        [Description("伪击转杀")]
        TurnKill = 7,
        [Description("乱水")]
        Water = 5,
        [Description("共杀")]
        Together = 8,
        [Description("劫火")]
        Flame = 15,
        [Description("笼络")]
        Befriend = 9,
        [Description("落石")]
        Rock = 10,
        [Description("连环")]
        Chain = 11,
        [Description("连弩")]
        CrossBow = 14,
        [Description("十面埋伏")]
        Ambush = 12,
        [Description("水攻")]
        Flood = 13,
        [Description("火箭")]
        FireArrow = 6,
        [Description("火计")]
        Fire = 1,
        [Description("陷阱")]
        Trap = 2,
        [Description("要击")]
        Hit = 3,
        [Description("虚兵")]
        False = 4,
        [Description("无")]
        None = 0,
        [Description("奇门遁甲")]
        Voodoo = 0x10,
    }
}
