// The start: does the Unity player's part for the game, whose scenes are not written. It starts the
// stand-in of the sign-in and point-card service, registers for each scene the scripts its root
// objects hold, loads Title and runs frames, paced as the player runs them, until the game quits or
// MaxSeconds have passed. Nobody presses a key or a button.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Game;
using UIControls;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const float MaxSeconds = 10;

    static void Main()
    {
        using (SignInService.Start())
        {
            SceneManager.Register("Title", typeof(Title), typeof(MessageBox), typeof(AllProducts), typeof(MobileLogin));
            SceneManager.Register("Select", typeof(SelectRoot));
            SceneManager.Register("Main", typeof(Main), typeof(MessageBox), typeof(AllProducts));
            SceneManager.Register("Battle", typeof(BattleRoot));
            SceneManager.Register("Fight", typeof(FightRoot));
            SceneManager.Register("Duel", typeof(UI), typeof(Generals));
            SceneManager.Register("End", typeof(EndController));
            SceneManager.LoadScene("Title");

            var clock = Stopwatch.StartNew();
            string scene = "";
            while (Time.time < MaxSeconds && !PlayerLoop.QuitRequested)
            {
                PlayerLoop.RunFrame();
                if (SceneManager.GetActiveScene().name != scene)
                    Console.WriteLine("Host: scene " + (scene = SceneManager.GetActiveScene().name) + " loaded");
                int ahead = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }
        Console.WriteLine("Host: ended after {0:0.#} s{1}", Time.time, PlayerLoop.QuitRequested ? ", the game quit" : "");
        Console.WriteLine("Host: scenarios loaded: " + string.Join(", ", GameData.GetAllScenarios().Select(s => s.StartYear + " " + s.LongName)));
        Console.WriteLine("Host: public key " + (SecurityHelper.PK == null ? "not fetched" : "fetched") + ", session " + (SecurityHelper.Session == null ? "none" : "open"));
        if (MessageBox.Current != null && MessageBox.Current.gameObject.activeSelf)
            Console.WriteLine("Host: on screen: " + MessageBox.Current.TextBox.text);
    }
}

/// <summary>
/// Root objects whose scripts sit on children, named as the scripts look them up: each builds its
/// children, sets what the scene sets on them, and then lets them wake.
/// </summary>
static class SceneObjects
{
    public static GameObject Child(Transform parent, string name, params Type[] scripts)
    {
        var child = new GameObject(name);
        child.SetActive(false);
        child.transform.SetParent(parent, false);
        foreach (Type script in scripts) child.AddComponent(script);
        return child;
    }
}

/// <summary>Select scene: the kingdom selection and, hidden beside it, the custom ruler dialog.</summary>
class SelectRoot : MonoBehaviour
{
    void Awake()
    {
        var select = SceneObjects.Child(transform, "Select", typeof(Select));
        select.GetComponent<Select>().Difficulty = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        SceneObjects.Child(transform, "KingMake", typeof(KingMakeController));
        select.SetActive(true);
    }
}

/// <summary>Battle scene: BattleRoot/Battle.</summary>
class BattleRoot : MonoBehaviour
{
    void Awake() { SceneObjects.Child(transform, "Battle", typeof(GameBaseController), typeof(BattleController)).SetActive(true); }
}

/// <summary>Fight scene: FightRoot/Fight.</summary>
class FightRoot : MonoBehaviour
{
    void Awake() { SceneObjects.Child(transform, "Fight", typeof(GameBaseController), typeof(FightController)).SetActive(true); }
}

/// <summary>Duel scene: UI/Duel, with the duel camera.</summary>
class UI : MonoBehaviour
{
    void Awake()
    {
        var duel = SceneObjects.Child(transform, "Duel", typeof(DuelController));
        var camera = new GameObject("DuelCamera");
        camera.AddComponent<Camera>();
        duel.GetComponent<DuelController>().DuelCamera = camera;
        duel.SetActive(true);
    }
}

/// <summary>Duel scene: the two generals, left and right.</summary>
class Generals : MonoBehaviour
{
    void Awake()
    {
        foreach (var side in new[] { Game.Logic.DuelSide.Left, Game.Logic.DuelSide.Right })
        {
            var general = SceneObjects.Child(transform, side + "General", typeof(DuelGeneralController));
            var controller = general.GetComponent<DuelGeneralController>();
            controller.Side = side;
            controller.CriticalEffect = SceneObjects.Child(general.transform, "CriticalEffect");
            general.SetActive(true);
        }
    }
}
