namespace Game.Logic
{
    public enum Season
    {
        /// <summary>
        /// Numbered 1 to 4 in calendar order.
        /// </summary>
        Spring = 1,
        Summer = 2,
        Fall = 3,
        Winter = 4,
    }
}
