/*
 * Battle states of an army stored as a byte; no member is zero.
 */
namespace Game.Data
{
    public enum BattleArmyStatus : byte
    {
        Active = 1,
        Flee = 2,
        Captured = 3,
        Dismiss = 4,
        Dead = 5,
        Hidden = 6,
    }
}
