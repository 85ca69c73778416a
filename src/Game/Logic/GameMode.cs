/*
 * Game modes as int values, with Classic as the default zero.
 */
namespace Game.Logic
{
    public enum GameMode : int
    {
        Classic = 0,
        Fantics = 1,
        Dream = 2,
    }
}
