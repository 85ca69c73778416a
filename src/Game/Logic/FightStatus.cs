/*
 * Phases of a fight, from Prepare at zero to End at 4.
 */
namespace Game.Logic
{
    public enum FightStatus
    {
        Prepare=0,
        Pause=1,
        Fight=2,
        Duel=3,
        End=4,
    }
}
