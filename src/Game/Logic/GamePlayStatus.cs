using Game.Data;

namespace Game.Logic
{
    public enum GamePlayStatus
    {
        /// <summary>
        /// Starts at 1.
        /// </summary>
        Running=1,
        LoadingGame = 2,
        BattleToMain = 3,
    }
}
