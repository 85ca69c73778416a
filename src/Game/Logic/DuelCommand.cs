/*
 * Enums for one-on-one duels: the action a duelist takes and which side of the duel a general
 * stands on.
 */
using Game.Logic;

namespace Game.Logic
{
    public enum DuelCommand
    {
        Attack = 1,
        Heavy = 2,
        Ctritical = 3,
        Induce = 4,
        Flee = 5,
        Surround = 6,
    }

    public enum DuelSide
    {
        None=0,
        Left=1,//取左侧武将列表  1-Game.Data.BattleSide.Defence
        Right=2,//2-Game.Data.BattleSide.Attack
    }
}
