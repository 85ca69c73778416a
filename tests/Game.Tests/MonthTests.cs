using Game;
using Game.AI;
using Game.Data;
using Game.Logic;

namespace Game.Tests;

// J10: a month of the shipped scenario, as Main.StartTurn / PlayTurn run it.
public class MonthTests
{
    [Fact]
    public void AMonthRunsOnTheShippedData()
    {
        GameInstance.LoadSetting();
        GameData.InitGameData(true);
        GameData.StartGamePlay(GameData.GetScenarioById(1), Difficulty.Pawn);
        var play = GameData.CurrentPlay;
        play.NewGame(GameData.GetKingdomById(3));
        var (year, month) = (play.Year, play.Month);

        var kingdoms = GameData.GetAllActiveKingdoms();
        play.CurrentKingdomQueue = kingdoms.Select(k => k.Id).ToArray();
        foreach (var e in play.StartMonth())
            e.Perform();
        for (play.CurrentKingdomIndex = 0; play.CurrentKingdomIndex < kingdoms.Length; play.CurrentKingdomIndex++)
        {
            var kingdom = play.CurrentKingdom = kingdoms[play.CurrentKingdomIndex];
            play.CommandCount = kingdom.GetCommandCount();
            if (kingdom != play.PlayerKingdom)
                AIMethod.Kingdom_Domination(kingdom, play);
        }
        play.NextMonth();

        Assert.Equal(new short[] { 1, 3 }, GameData.GetAllActiveKingdoms().Select(k => k.Id).OrderBy(i => i));
        Assert.Equal(month == 12 ? year + 1 : year, play.Year);
        Assert.Equal(month % 12 + 1, play.Month);
    }
}
