namespace Game.Data
{
    /// <summary>
    /// Starts at 1, so a default of 0 matches no status.
    /// </summary>
    public enum KingdomStatus
    {
        Running=1,
        Exile=2,
        Extinct=3,
    }
}
