/*
 * Integer constants for the levels of governor betrayal, from none upward.
 */
namespace Game.Core
{
    /// <summary>
    /// 太守叛变的等级
    /// </summary>
    public static class GameLevelBetray
    {
        public const int No = 0;
        public const int Hard = 2;
        public const int VeryHard = 3;
    }
}
