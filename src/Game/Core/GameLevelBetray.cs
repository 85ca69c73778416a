namespace Game.Core
{
    /// <summary>
    /// 太守叛变的等级，the values of GameInstance.BetrayLevel (the index of the setting's toggle;
    /// 1, the default, is the normal level).
    /// </summary>
    public static class GameLevelBetray
    {
        public const int No = 0;
        public const int Hard = 2;
        public const int VeryHard = 3;
    }
}
