using System;

namespace Game
{
    /// <summary>
    /// 游戏规则异常：a command that the rules refuse. The message is shown to the player.
    /// </summary>
    public class GameException : Exception
    {
        public GameException(string message) : base(message)
        {
        }
    }
}
