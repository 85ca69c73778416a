using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The shipped scenario 1 started as the program starts it, the player as the given kingdom,
/// and the scenes loaded as the program loads them, from the host's registration.</summary>
static class TestGame
{
    public static GamePlay Start(short kingdom, Difficulty difficulty = Difficulty.Pawn)
    {
        GameData.InitGameData(true);
        GameData.StartGamePlay(GameData.GetScenarioById(1), difficulty);
        GameData.CurrentPlay.NewGame(GameData.GetKingdomById(kingdom));
        return GameData.CurrentPlay;
    }

    /// <summary>A fresh start of the player with the host's scenes, then the scene loaded (at the end of a
    /// frame) and its first frame run.</summary>
    public static void Load(string scene)
    {
        PlayerLoop.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
    }

    /// <summary>A general added to the game as a row of the scenario's General.txt gives him: his city, status,
    /// start method and its related id, and special mark; the rest plain (force and intelligence 60, start year 190).</summary>
    public static General AddGeneral(short id, short city, GeneralStatus status, GeneralStartMethod method = GeneralStartMethod.Any, short related = 0, string mark = "")
    {
        var general = new General($"{id}\t新人\t1\t0\t{city}\t{(int)status}\t190\t{(int)method}\t{related}\t80\t60\t60\t60\t80\t0\t2\t0\t30\t0\t1\t[1]\t1\t4\t[]\t{mark}\t".Split('\t'));
        GameData.CurrentPlay.AddGeneral(general);
        return general;
    }

    /// <summary>The Main scene entered as a game saved in the player's turn is loaded, so his turn comes
    /// at once; Main needs a session, which only the test's own call sets. With a city, the player clicks it.</summary>
    public static Transform MainScene(City city = null)
    {
        SecurityHelper.Session = new GameSession();
        var play = GameData.CurrentPlay;
        play.Status = GamePlayStatus.LoadingGame;
        play.CurrentKingdomQueue = GameData.GetAllActiveKingdoms().Select(k => k.Id).ToArray();
        play.CurrentKingdomIndex = Array.IndexOf(play.CurrentKingdomQueue, play.PlayerKingdom.Id);
        Load("Main");
        PlayerLoop.RunFor(2);
        var main = GameObject.Find("Main").transform;
        if (city != null)
            Click(main.Find("Cities").GetComponent<CitiesController>().GetCityControllerByData(city).transform);
        return main;
    }

    /// <summary>A player's click on the button, which must be on the screen and enabled, then the frames
    /// of a second, as a player leaves them before the next.</summary>
    public static void Click(Transform button, float seconds = 1)
    {
        Assert.True(Shown(button) && button.GetComponent<Button>().interactable, button.name + " cannot be clicked");
        button.GetComponent<Button>().onClick.Invoke();
        PlayerLoop.RunFor(seconds);
    }

    public static bool Shown(Transform t) => t == null || t.gameObject.activeSelf && Shown(t.parent);

    /// <summary>A key or mouse button pressed, then the frames of a second.</summary>
    public static void Press(KeyCode key, float seconds = 1)
    {
        Input.Press(key);
        PlayerLoop.RunFor(seconds);
    }
}
