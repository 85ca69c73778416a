/*
 * Enums for fight and battle AI: fight commands, byte-typed AI orders and AI states.
 * BattleAICommand values are not in declaration order and skip 5 to 7.
 */
namespace Game.Logic
{
    public enum FightCommand
    {
        None = 0,
        Wait=1,
        Forward=2,
        Surround=3,
        Flee=4,
        Strategy=5,
        Defence=6,
    }

    public enum BattleAICommand : byte
    {
        None = 0,
        Back = 3,
        Forward = 4,
        Defence = 1,
        Wait = 2,
        Strategy = 8,
        Flee = 9,
    }

    public enum BattleAIStatus
    {
        Stay=1,
        March=2,
        Charge=3,
        Attack=4,
        Cast=5,
        Flee=6,
    }
}
