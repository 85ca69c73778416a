// The scenes, which are not written: for each scene the scripts its root objects hold, and where
// those scripts sit on named children or need values the scene sets, a small layout that makes those
// objects. The start and the tests load the scenes from this registration.
using System;
using Game;
using UIControls;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Registers each scene of the game with the engine stand-in.</summary>
    public static void Register()
    {
        SceneManager.Register("Title", typeof(TitleLayout), typeof(MessageBox), typeof(AllProducts), typeof(MobileLogin));
        SceneManager.Register("Select", typeof(SelectLayout));
        SceneManager.Register("Main", typeof(MainLayout), typeof(MessageBox), typeof(AllProducts));
        SceneManager.Register("Battle", typeof(BattleLayout));
        SceneManager.Register("Fight", typeof(FightLayout));
        SceneManager.Register("Duel", typeof(DuelLayout));
        SceneManager.Register("End", typeof(EndController));

        // The settings dialog's prefab: a toggle for each betrayal level (GameLevelBetray 0-3), game
        // mode and event detail level (0 and 1, as Main reads it).
        Transform options = Resources.Load<GameObject>("UI/palSetting").transform.Find("Options");
        foreach (var (group, count) in new[] { ("BetrayLevel", 4), ("GameMode", 3), ("EventDetail", 2) })
            for (Transform toggles = options.Find(group); toggles.childCount < count;)
                new GameObject("Toggle" + toggles.childCount).AddComponent<Toggle>().transform.SetParent(toggles, false);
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

/// <summary>Select: the kingdom selection and, beside it, the custom ruler dialog, which hides itself.</summary>
class SelectLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var ui = Root("UI");
        Child(ui, "Select", typeof(Select)).GetComponent<Select>().Difficulty = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        Child(ui, "KingMake", typeof(KingMakeController));
        return new[] { ui };
    }
}

/// <summary>Main: the map with its panels for orders (the attorney's and the adventure's among them)
/// and results (whose message is typed into its text) and the cities on it; the scenes of play
/// count the play time.</summary>
class MainLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        // The panels' scripts come first, so their Start runs before Main's, which hides them.
        var main = Root("Main");
        var domination = Child(main, "palDomination", typeof(DominationController));
        Child(domination, "imgAttorney", typeof(AttorneyController));
        // The adventure's recall offers up to five dead generals, each in a slot of its list.
        var recall = Child(Child(Child(domination, "imgAdventure", typeof(AdventureController)), "RecallGeneralSelect"), "List");
        for (int i = 0; i < 5; i++) Child(recall, "General" + i);
        var result = Child(main, "palResult", typeof(ResultController));
        Child(Child(result, "imgMessage"), "txtMessage", typeof(MessageController));
        Child(main, "Cities", typeof(CitiesController));
        main.AddComponent<Main>();
        main.AddComponent<GameBaseController>().RecordGamePlay = true;
        return new[] { main };
    }
}

/// <summary>Battle: BattleRoot/Battle, with its stage banner (shown by the battle), its header and the
/// strategy menu's buttons, Strategy1 to Strategy17.</summary>
class BattleLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var root = Root("BattleRoot");
        var battle = Child(root, "Battle", typeof(GameBaseController), typeof(BattleController));
        battle.GetComponent<GameBaseController>().RecordGamePlay = true;
        Child(battle, "BattleAnnounce", typeof(BattleAnnounceController)).SetActive(false);
        Child(battle, "BattleHUB", typeof(BattleHUBController));
        var strategies = Child(battle, "BattleStrategy", typeof(BattleStrategyController));
        foreach (Game.Data.BattleStrategy strategy in Enum.GetValues(typeof(Game.Data.BattleStrategy)))
            if (strategy != Game.Data.BattleStrategy.None) Child(strategies, "Strategy" + (int)strategy, typeof(Button));
        return new[] { root };
    }
}

/// <summary>Fight: FightRoot/Fight, with a speed toggle for each fight speed, 0 to 2.</summary>
class FightLayout : SceneLayout
{
    protected override GameObject[] Build()
    {
        var root = Root("FightRoot");
        var fight = Child(root, "Fight", typeof(GameBaseController), typeof(FightController));
        fight.GetComponent<GameBaseController>().RecordGamePlay = true;
        var speed = Child(fight, "Speed");
        for (int i = 0; i < 3; i++) Child(speed, "Speed" + i, typeof(Toggle));
        return new[] { root };
    }
}

/// <summary>Duel: the two generals, left and right, the duel camera and UI/Duel with each general's
/// panel.</summary>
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
        var duel = Child(ui, "Duel", typeof(DuelController));
        duel.GetComponent<DuelController>().DuelCamera = camera;
        foreach (var side in new[] { Game.Logic.DuelSide.Left, Game.Logic.DuelSide.Right })
            Child(duel, side + "General", typeof(DuelGeneralUIController)).GetComponent<DuelGeneralUIController>().Side = side;
        return new[] { generals, camera, ui };
    }
}
