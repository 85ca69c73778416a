namespace Game.Data
{
    public enum BattleArmyStatus : byte
    {
        /// <summary>
        /// Stored as a byte and starting at 1, so 0 is not a valid status.
        /// </summary>
        Active = 1,
        Flee = 2,
        Captured = 3,
        Dismiss = 4,
        Dead = 5,
        Hidden = 6,
    }
}
