namespace Game.Data
{
    /// <summary>
    /// Waiting (0) is the default, which Kingdom.Populate turns into Running.
    /// </summary>
    public enum KingdomStatus
    {
        Waiting=0,
        Running=1,
        Exile=2,
        Extinct=3,
    }
}
