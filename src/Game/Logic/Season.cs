/*
 * The four seasons numbered 1 to 4; zero names no season.
 */
namespace Game.Logic
{
    public enum Season
    {
        Spring = 1,
        Summer = 2,
        Fall = 3,
        Winter = 4,
    }
}
