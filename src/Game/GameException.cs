/*
 * An exception that carries the message for a broken game rule.
 */
using System;

namespace Game
{
    /// <summary>
    /// 游戏规则异常
    /// </summary>
    public class GameException : Exception
    {
        public GameException(string message) : base(message)
        {
        }
    }
}
