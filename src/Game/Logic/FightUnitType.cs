/*
 * Enums describing a fight unit: its kind, its facing, its current action and its status.
 * FightUnitStatus jumps from Active at 1 to Flee at 5.
 */
namespace Game.Logic
{
    public enum FightUnitType
    {
        General=1,
        Cavary=2,
        Archer=3,
        Infantry=4,
    }

    public enum FightUnitDirection
    {
        Middle=0,
        Down=1,
        Left=2,
        Right=3,
        Up=4,
    }

    public enum FightUnitAction
    {
        Idle=1,
        Move=2,
        Attack=3,
    }

    public enum FightUnitStatus
    {
        Active=1,//主动
        Flee=5,//逃脱
        Dead=6,//死亡
        Capture=7,//俘虏
        Leave=8,//离开
    }
}
