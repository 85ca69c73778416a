/*
 * States of game play. No member is zero, so an unset value is unnamed.
 */
using Game.Data;

namespace Game.Logic
{
    public enum GamePlayStatus
    {
        Running=1,
        LoadingGame = 2,
        BattleToMain = 3,
    }
}
