using Game;
using Game.Data;
using Game.Logic;

/// <summary>The shipped scenario 1 started as the program starts it, the player as the given kingdom.</summary>
static class TestGame
{
    public static GamePlay Start(short kingdom, Difficulty difficulty = Difficulty.Pawn)
    {
        GameData.InitGameData(true);
        GameData.StartGamePlay(GameData.GetScenarioById(1), difficulty);
        GameData.CurrentPlay.NewGame(GameData.GetKingdomById(kingdom));
        return GameData.CurrentPlay;
    }
}
