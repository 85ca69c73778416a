// The scenes, which are not written: for each scene the scripts its root objects hold, and where
// those scripts sit on named children or need values the scene sets, a small layout that makes those
// objects. The start and the tests load the scenes from this registration.
using System;
using Game;
using UIControls;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    /// <summary>Registers each scene of the game with the engine stand-in.</summary>
    public static void Register()
    {
        SceneManager.Register("Title", typeof(Title), typeof(MessageBox), typeof(AllProducts), typeof(MobileLogin));
        SceneManager.Register("Select", typeof(SelectLayout));
        SceneManager.Register("Main", typeof(MainLayout), typeof(MessageBox), typeof(AllProducts));
        SceneManager.Register("Battle", typeof(BattleLayout));
        SceneManager.Register("Fight", typeof(FightLayout));
        SceneManager.Register("Duel", typeof(DuelLayout));
        SceneManager.Register("End", typeof(EndController));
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

/// <summary>Main: the map with its panels for orders (the attorney's and the adventure's among them)
/// and results and the cities on it; the scenes of play count the play time.</summary>
class MainLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        // The panels' scripts come first, so their Start runs before Main's, which hides them.
        var main = Root("Main");
        var domination = Child(main, "palDomination", typeof(DominationController));
        Child(domination, "imgAttorney", typeof(AttorneyController));
        Child(domination, "imgAdventure", typeof(AdventureController));
        Child(main, "palResult", typeof(ResultController));
        Child(main, "Cities", typeof(CitiesController));
        main.AddComponent<Main>();
        main.AddComponent<GameBaseController>().RecordGamePlay = true;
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
