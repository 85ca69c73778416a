namespace Game.Logic
{
    public enum GameMode : int
    {
        /// <summary>
        /// The int values are fixed and may be saved with a game.
        /// </summary>
        Classic = 0,
        Fantics = 1,
        Dream = 2,
    }
}
