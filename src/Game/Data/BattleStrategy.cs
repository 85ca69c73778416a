/*
 * Battle strategies that can be cast, stored as a byte with None at zero and the rest numbered 1
 * to 17 in declaration order. Each member's Description attribute holds its Chinese display name.
 */
namespace Game.Data
{
    /// <summary>
    /// The values run without gaps from 0 to 17, so casting any byte in that range gives a named
    /// member. Numbers above 17 give no member.
    /// </summary>
    public enum BattleStrategy : byte
    {
        [System.ComponentModel.Description("无")] None = 0,
        [System.ComponentModel.Description("火计")]Fire = 1,
        [System.ComponentModel.Description("陷阱")] Trap = 2,
        [System.ComponentModel.Description("要击")] Hit = 3,
        [System.ComponentModel.Description("虚兵")] False = 4,
        [System.ComponentModel.Description("乱水")] Water = 5,
        [System.ComponentModel.Description("火箭")] FireArrow = 6,
        [System.ComponentModel.Description("伪击转杀")] TurnKill = 7,
        [System.ComponentModel.Description("共杀")] Together = 8,
        [System.ComponentModel.Description("笼络")] Befriend = 9,
        [System.ComponentModel.Description("落石")] Rock = 10,
        [System.ComponentModel.Description("连环")] Chain = 11,
        [System.ComponentModel.Description("十面埋伏")] Ambush = 12,
        [System.ComponentModel.Description("水攻")] Flood = 13,
        [System.ComponentModel.Description("连弩")] CrossBow = 14,
        [System.ComponentModel.Description("劫火")] Flame = 15,
        [System.ComponentModel.Description("奇门遁甲")] Voodoo = 16,
        [System.ComponentModel.Description("落雷")] Thunder = 17,
    }
}
