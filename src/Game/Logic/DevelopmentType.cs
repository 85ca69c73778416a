namespace Game.Logic
{
    public enum DevelopmentType
    {
        /// <summary>
        /// Starts at 0, unlike most enums here.
        /// </summary>
        Farm = 0,
        Commerial = 1,
        Population = 2,
        AntiDisaster = 3,//治安
    }
}
