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
        bool keyFromStandIn;
        using (var service = SignInService.Start())
        {
            SceneManager.Register("Title", typeof(TitleLayout), typeof(MessageBox), typeof(AllProducts), typeof(MobileLogin));
            SceneManager.Register("Select", typeof(SelectLayout));
            SceneManager.Register("Main", typeof(MainLayout), typeof(MessageBox), typeof(AllProducts));
            SceneManager.Register("Battle", typeof(BattleLayout));
            SceneManager.Register("Fight", typeof(FightLayout));
            SceneManager.Register("Duel", typeof(DuelLayout));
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
            keyFromStandIn = SecurityHelper.PK == service.PublicKey;
        }
        Console.WriteLine("Host: ended after {0:0.#} s{1}", Time.time, PlayerLoop.QuitRequested ? ", the game quit" : "");
        Console.WriteLine("Host: scenarios loaded: " + string.Join(", ", GameData.GetAllScenarios().Select(s => s.StartYear + " " + s.LongName)));
        Console.WriteLine("Host: public key " + (keyFromStandIn ? "fetched from the sign-in stand-in" : SecurityHelper.PK == null ? "not fetched" : "fetched") + ", session " + (SecurityHelper.Session == null ? "none" : "open"));
        if (MessageBox.Current != null && MessageBox.Current.gameObject.activeSelf)
            Console.WriteLine("Host: on screen: " + MessageBox.Current.TextBox.text);
    }
}

/// <summary>
/// Stands for a scene whose scripts sit on named children or need what the scene sets on them: it
/// makes the scene's root objects inactive with their scripts, sets those values, wakes the roots in
/// order, as Unity loads a scene, and then goes.
/// </summary>
abstract class SceneLayout : MonoBehaviour
{
    void Awake()
    {
        foreach (GameObject root in Build()) root.SetActive(true);
        Destroy(gameObject);
    }

    protected abstract GameObject[] Build();

    protected static GameObject Root(string name, params Type[] scripts)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        foreach (Type script in scripts) root.AddComponent(script);
        return root;
    }

    protected static GameObject Child(GameObject parent, string name, params Type[] scripts)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        foreach (Type script in scripts) child.AddComponent(script);
        return child;
    }
}

/// <summary>Title: the title and, hidden under it, the new-game panel.</summary>
class TitleLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var title = Root("Title", typeof(Title));
        Child(title, "palScenario", typeof(ScenarioController)).SetActive(false);
        return new[] { title };
    }
}

/// <summary>Select: the kingdom selection and, hidden beside it, the custom ruler dialog.</summary>
class SelectLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var ui = Root("UI");
        Child(ui, "Select", typeof(Select)).GetComponent<Select>().Difficulty = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        Child(ui, "KingMake", typeof(KingMakeController)).SetActive(false);
        return new[] { ui };
    }
}

/// <summary>Main: the map with its panels for orders and results and the cities on it; the scenes of
/// play count the play time.</summary>
class MainLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var main = Root("Main", typeof(Main), typeof(GameBaseController));
        main.GetComponent<GameBaseController>().RecordGamePlay = true;
        Child(main, "palDomination", typeof(DominationController));
        Child(main, "palResult", typeof(ResultController));
        Child(main, "Cities", typeof(CitiesController));
        return new[] { main };
    }
}

/// <summary>Battle: BattleRoot/Battle.</summary>
class BattleLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var root = Root("BattleRoot");
        Child(root, "Battle", typeof(GameBaseController), typeof(BattleController)).GetComponent<GameBaseController>().RecordGamePlay = true;
        return new[] { root };
    }
}

/// <summary>Fight: FightRoot/Fight.</summary>
class FightLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var root = Root("FightRoot");
        Child(root, "Fight", typeof(GameBaseController), typeof(FightController)).GetComponent<GameBaseController>().RecordGamePlay = true;
        return new[] { root };
    }
}

/// <summary>Duel: the two generals, left and right, the duel camera and UI/Duel.</summary>
class DuelLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var generals = Root("Generals");
        foreach (var side in new[] { Game.Logic.DuelSide.Left, Game.Logic.DuelSide.Right })
        {
            var general = Child(generals, side + "General", typeof(DuelGeneralController)).GetComponent<DuelGeneralController>();
            general.Side = side;
            general.CriticalEffect = Child(general.gameObject, "CriticalEffect");
        }
        var camera = Root("DuelCamera", typeof(Camera));
        var ui = Root("UI");
        Child(ui, "Duel", typeof(DuelController)).GetComponent<DuelController>().DuelCamera = camera;
        return new[] { generals, camera, ui };
    }
}
