using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests;

// J15 fight, J16 duel, J17 adventure on the shipped data. The fight is the one between the corps
// leaders of a battle begun by the attack order: 东将甲 of 东乡 against 西将乙, who leads 西乡.
public class FightDuelTests
{
    static FightDuelTests() { FightArmyLogic.OnUseStragegy += (army, strategy, success) => { }; }

    static GamePlay NewGame(Difficulty difficulty = Difficulty.Pawn)
    {
        PlayerLoop.Reset();
        Scenes.Register();
        SecurityHelper.Session = new GameSession();
        GameInstance.LoadSetting();
        return TestGame.Start(1, difficulty);
    }

    static Fight StartFight(bool units = true)
    {
        NewGame();
        BattleLogic.StartMyAttackBattle(new BattleCorpsData(BattleSide.Attack, 500, 500, 2, new short[] { 9 }), GameData.GetCityById(5));
        var fight = FightLogic.Current = new Fight(BattleLogic.Current.AttackCorps.Leader, BattleLogic.Current.DefendCorps.Leader);
        if (units)
        {
            fight.Attacker.GenerateUnits();
            fight.Defender.GenerateUnits();
        }
        return fight;
    }

    // The Fight scene, as the host lays it out, over a stand-in of the battle, as BattleInstance.StartFight adds it.
    static Parent OpenFightScene()
    {
        var battle = new GameObject("Battle").AddComponent<Parent>();
        AlleriaScene.AddScene("Fight", battle.gameObject);
        PlayerLoop.RunFor(0.1f);
        return battle;
    }

    static void Click(Transform button) { button.GetComponent<Button>().onClick.Invoke(); }

    // Answers yes to an open confirm box; true if there was one.
    static bool ConfirmYes()
    {
        var box = GameObject.Find("UI").transform.GetComponentsInChildren<ConfirmBoxController>().FirstOrDefault();
        if (box != null) Click(box.transform.Find("Yes"));
        return box != null;
    }

    // J15: the speed toggle, the formation panel, orders to the units, the fight running frame by frame, resigning, the end.
    [Fact]
    public void AFightRunsFromTheFormationToTheResignation()
    {
        var fight = StartFight(false);
        var battle = OpenFightScene();
        GameObject.Find("FightRoot/Fight/Speed/Speed2").GetComponent<Toggle>().isOn = true;
        Assert.Equal(2, GameInstance.FightSpeed);

        FightScene.FightCtrl.SelectFormat((int)FightFormat.Taper);
        foreach (var type in new[] { FightUnitType.Cavary, FightUnitType.Archer, FightUnitType.Infantry })
            FightScene.CommandCtrl.SendCommand((int)type + ":" + (int)FightCommand.Forward);
        Click(FightScene.FightInfo.Find("Resume"));
        Assert.Equal(CoreMethod.Fight_GetFormatPoints(FightFormat.Taper, false).Take(fight.PlayerArmy.Units.Count), fight.PlayerArmy.Units.Select(u => u.Location));
        Assert.All(fight.PlayerArmy.Units.Skip(1), u => Assert.Equal(FightCommand.Forward, u.Command));
        Assert.Equal(FightFormat.Castle, fight.AIArmy.Format);
        // The archers' row shows the first of their tactics, and the next when the first runs out.
        fight.PlayerArmy.StrategyPoint = 100;
        foreach (var stg in new[] { FightStrategy.LongBow, FightStrategy.Raise })
            FightScene.CommandCtrl.SendStrategy(((int)stg).ToString());
        var archers = FightScene.CommandCtrl.transform.Find("ArmyInfoLeft").GetChild((int)FightUnitType.Archer - 1).Find("Status1");
        PlayerLoop.RunFor(1);
        Assert.Equal("fightstrategy" + (int)FightStrategy.LongBow, archers.GetComponent<Image>().sprite.name);
        fight.PlayerArmy.RemoveStrategy(FightStrategy.LongBow);
        PlayerLoop.RunFor(1);
        Assert.Equal("fightstrategy" + (int)FightStrategy.Raise, archers.GetComponent<Image>().sprite.name);
        int Total() => fight.Attacker.Units.Concat(fight.Defender.Units).Sum(u => u.Amount);
        for (int total = Total(), i = 0; i < 60 && Total() == total; i++)
            PlayerLoop.RunFor(1);
        Assert.Equal(FightStatus.Fight, fight.Status);
        Assert.True(fight.Turn > 1);

        Click(FightScene.FightField);
        Click(FightScene.FightInfo.Find("Resign"));
        Assert.True(ConfirmYes());
        PlayerLoop.RunFrame();
        Assert.Equal(FightStatus.End, fight.Status);
        Click(FightScene.FightInfo.Find("Resume"));

        Assert.Equal("Fight", battle.Callback);
        Assert.Equal(BattleArmyStatus.Captured, fight.PlayerArmy.BattleArmy.Status);
        Assert.Equal(0, fight.PlayerArmy.General.Army);
        GameInstance.FightSpeed = 1;
    }

    // J15's Challenge tactic: the fight stops for a duel, and its Resume button opens the Duel scene.
    static (Fight, Parent) ChallengeIntoADuel()
    {
        var fight = StartFight(false);
        var battle = OpenFightScene();
        FightScene.FightCtrl.SelectFormat((int)FightFormat.Goose);
        Click(FightScene.FightInfo.Find("Resume"));
        fight.PlayerArmy.StrategyPoint = 100;
        while (!fight.AIArmy.HasStrategy(FightStrategy.Challenge))
            FightScene.CommandCtrl.SendStrategy(((int)FightStrategy.Challenge).ToString());
        PlayerLoop.RunFrame();
        Assert.Equal(FightStatus.Duel, fight.Status);
        Click(FightScene.FightInfo.Find("Resume"));
        PlayerLoop.RunFor(0.1f);
        Assert.Same(fight.PlayerArmy.General, Duel.Current.LeftGeneral.General);
        Assert.Equal(fight.PlayerArmy.General.Data.Name, DuelScene.LeftGeneralUI.transform.Find("Face/Name").GetComponent<Text>().text);
        return (fight, battle);
    }

    // Plays the player's commands in turn, and answers yes to the AI's pleas, until the duel is over
    // and its result is back in the fight.
    static void PlayDuel(params DuelCommand[] commands)
    {
        var left = new Queue<DuelCommand>(commands);
        for (int i = 0; i < 300 && SceneManager.GetSceneByName("Duel").isLoaded; i++)
        {
            PlayerLoop.RunFor(0.5f);
            if (!ConfirmYes() && DuelScene.UI_Skills.gameObject.activeSelf)
                DuelScene.LeftGeneralCtrl.PerformCommand((int)left.Dequeue());
        }
    }

    // J16: the player's general uses the blows and at last surrenders, the AI answers, and the result
    // ends the fight.
    [Fact]
    public void AChallengeLeadsIntoADuelWhoseResultEndsTheFight()
    {
        var (fight, battle) = ChallengeIntoADuel();
        var duel = Duel.Current;
        PlayDuel(DuelCommand.Attack, DuelCommand.Heavy, DuelCommand.Ctritical, DuelCommand.Surround);

        Assert.True(duel.IsOver);
        Assert.Equal(FightStatus.End, fight.Status);
        Assert.Equal((duel.LeftGeneral.Status, duel.RightGeneral.Status), (fight.PlayerArmy.Leader.Status, fight.AIArmy.Leader.Status));
        Assert.Equal(duel.RightGeneral.General.CurrentStamina, fight.AIArmy.Leader.Amount);
        Assert.False(fight.AIArmy.HasStrategy(FightStrategy.Challenge));
        Click(FightScene.FightInfo.Find("Resume"));
        Assert.Equal("Fight", battle.Callback);
    }

    // J16 induce and flee, by a far stronger player: a general won over surrenders, unless he is loyal
    // (90 and more), then he flees; the player flees at the latest after a few tries.
    [Theory]
    [InlineData(DuelCommand.Induce, 50, FightUnitStatus.Active, FightUnitStatus.Capture)]
    [InlineData(DuelCommand.Induce, 90, FightUnitStatus.Active, FightUnitStatus.Flee)]
    [InlineData(DuelCommand.Flee, 90, FightUnitStatus.Flee, FightUnitStatus.Active)]
    public void InduceAndFleeEndTheDuel(DuelCommand command, int loyal, FightUnitStatus player, FightUnitStatus ai)
    {
        var (fight, _) = ChallengeIntoADuel();
        (fight.PlayerArmy.General.Data.Force, fight.AIArmy.General.Data.Loyal) = (200, loyal);
        PlayDuel(Enumerable.Repeat(command, 20).ToArray());

        Assert.Equal((FightStatus.End, player, ai), (fight.Status, fight.PlayerArmy.Leader.Status, fight.AIArmy.Leader.Status));
    }

    // A unit killed by the counterblow to its own attack still hands the turn on to the next unit.
    [Fact]
    public void AUnitKilledByItsOwnBlowsCounterHandsTheTurnOn()
    {
        var fight = StartFight(false);
        OpenFightScene();
        FightScene.FightCtrl.SelectFormat((int)FightFormat.Goose);
        var unit = fight.PlayerArmy.Units.Last(u => u.Type == FightUnitType.Infantry);
        var archer = fight.AIArmy.Units.First(u => u.Type == FightUnitType.Archer);
        (unit.Location, archer.Location, unit.Amount) = (new Point(11, 0), new Point(12, 0), 1);

        Click(FightScene.FightInfo.Find("Resume"));
        PlayerLoop.RunFor(10);

        Assert.Equal(FightUnitStatus.Dead, unit.Status);
        Assert.True(fight.Turn > 1);
    }

    // J16: a duel won against an employed AI general offers his special weapon to the winner; his
    // plain armour is not offered.
    [Fact]
    public void TheDuelWinnerTakesTheLosersSpecialWeapon()
    {
        var fight = StartFight();
        General winner = fight.PlayerArmy.General.Data, loser = fight.AIArmy.General.Data;
        (winner.WeaponId, loser.WeaponId) = (6, 10); // 10: the shipped special spear
        var armor = loser.ArmorId;
        var parent = new GameObject("Fight").AddComponent<Parent>();
        Duel.CreateDuel(fight.PlayerArmy.General, fight.AIArmy.General);
        Duel.Current.RightGeneral.Status = FightUnitStatus.Dead;
        AlleriaScene.AddScene("Duel", parent.gameObject);

        for (int i = 0; i < 30 && !ConfirmYes(); i++)
            PlayerLoop.RunFor(1);
        PlayerLoop.RunFor(1);

        Assert.Equal("Duel", parent.Callback);
        Assert.Equal((10, 6), (winner.WeaponId, loser.WeaponId));
        Assert.Equal(armor, loser.ArmorId);
    }

    // J17 as the map joins it: the third month's adventure opens order 38 in its city only; the picked
    // general wins the visual duel, which leaves his stamina as it was, and the choice made on the
    // panel and confirmed is applied for a command book, closing the adventure.
    [Fact]
    public void TheAdventureIsTakenByOrder38OnTheMap()
    {
        var play = NewGame();
        Adventure.Current = null;
        play.Month = 3;
        foreach (var e in play.StartMonth())
            e.Perform();
        var city = Adventure.Current.AdventureCity;
        var (order, parent) = (GameData.GetOrderById(38), GameData.GetOrderById(15));
        Assert.All(play.PlayerKingdom.GetCities(), c => Assert.Equal(c == city, c.GetSubOrdersByCity(parent).Contains(order)));
        var general = city.GetGenerals().First();
        var (level, stamina, books) = (general.Level, general.CurrentStamina, play.CommandCount = play.PlayerKingdom.GetCommandCount());
        general.Force = 200;

        var main = TestGame.MainScene(city);
        foreach (var button in new[] { "palDomination/imgOrder/order15", "palDomination/imgOrder/order38", "imgGeneralSelect/general" + general.Id })
            TestGame.Click(main.Find(button));
        PlayDuel(Enumerable.Repeat(DuelCommand.Attack, 30).ToArray());
        Assert.Equal((general, stamina), (Duel.Current.Winner.General.Data, general.CurrentStamina));

        TestGame.Click(main.Find("palDomination/imgAdventure/UpgrateGeneral"));
        TestGame.Click(main.Find("palResult/btnOK"));
        Assert.Equal((level + 1, 1, books - 1), (general.Level, play.AdventureCount, play.CommandCount));
        Assert.Null(Adventure.Current);
    }

    // J17's choice panel, shown again for the next adventure, shows the recall's fee once and asks for it once.
    [Fact]
    public void TheAdventurePanelShownAgainAsksOnceForTheRecallFee()
    {
        NewGame(Difficulty.General).CommandCount = 3;
        var panel = TestGame.MainScene().Find("palDomination/imgAdventure").GetComponent<AdventureController>();
        for (int i = 0; i < 2; i++)
            panel.Show(GameData.GetGeneralById(1), GameData.GetGeneralById(993), (choice, id) => { });
        Assert.Equal("1000金", panel.transform.Find("RecallDeadGeneral/Fee").GetComponent<Text>().text);
        Click(panel.transform.Find("RecallDeadGeneral"));
        Assert.True(ConfirmYes());
        PlayerLoop.RunFrame();
        Assert.False(ConfirmYes());
    }

    // Tactics: one short of points does nothing; the paid ones last their turns on their unit types.
    [Fact]
    public void TacticsNeedTheirPointsAndLastTheirTurns()
    {
        var army = StartFight().PlayerArmy;
        var archer = army.Units.First(u => u.Type == FightUnitType.Archer);
        int cost = SkillLogic.ApplyFightStrategyCost(army, FightStrategy.LongBow);
        army.StrategyPoint = cost - 1;
        army.UseStrategy(FightStrategy.LongBow);
        Assert.Equal((cost - 1, 4), (army.StrategyPoint, archer.AttackRange));

        army.StrategyPoint = 20;
        army.UseStrategy(FightStrategy.LongBow);
        army.UseStrategy(FightStrategy.Raise);
        Assert.Equal(20 - cost - SkillLogic.ApplyFightStrategyCost(army, FightStrategy.Raise), army.StrategyPoint);
        Assert.Equal((6, 1), (archer.AttackRange, army.Leader.AttackRange));
        Assert.Equal(new[] { FightUnitType.Cavary, FightUnitType.Archer, FightUnitType.Infantry }, army.Strategies.Where(s => s.Strategy == FightStrategy.Raise).Select(s => s.UnitType));
        for (int turn = 0; turn < 3; turn++) army.RefreshStrategy();
        Assert.True(army.HasStrategy(FightStrategy.LongBow));
        army.RefreshStrategy();
        Assert.Empty(army.Strategies);
    }

    // The fight's end on the battle armies: a captured enemy leader, a fallen player leader who escapes
    // when generals never die, a fleeing one who only loses stamina, and one whom that loss kills.
    [Fact]
    public void TheFightsEndMarksTheBattleArmies()
    {
        var fight = StartFight();
        GameInstance.GeneralNeverDie = true;
        fight.AIArmy.Leader.Status = FightUnitStatus.Capture;
        fight.PlayerArmy.Leader.Status = FightUnitStatus.Dead;
        FightLogic.FinalizeFight();
        GameInstance.GeneralNeverDie = false;
        Assert.Equal((BattleArmyStatus.Flee, BattleArmyStatus.Captured), (fight.PlayerArmy.BattleArmy.Status, fight.AIArmy.BattleArmy.Status));
        Assert.Equal((0, 0), (fight.PlayerArmy.General.Army, fight.AIArmy.General.Army));

        fight = StartFight();
        var stamina = fight.PlayerArmy.General.CurrentStamina;
        fight.PlayerArmy.Leader.Status = FightUnitStatus.Flee;
        fight.AIArmy.Units[1].Amount = 0;
        FightLogic.FinalizeFight();
        Assert.Equal(BattleArmyStatus.Active, fight.PlayerArmy.BattleArmy.Status);
        Assert.True(fight.PlayerArmy.General.CurrentStamina < stamina);
        Assert.Equal(fight.AIArmy.GetArmyAmount(true), fight.AIArmy.General.Army);

        fight = StartFight();
        fight.PlayerArmy.General.CurrentStamina = 1;
        fight.PlayerArmy.Leader.Status = FightUnitStatus.Flee;
        FightLogic.FinalizeFight();
        Assert.Equal((FightUnitStatus.Dead, 0), (fight.PlayerArmy.Leader.Status, fight.PlayerArmy.General.Army));
    }

    // Archers' arrows: each volley costs the player's corps one gold, none without gold; the arrow
    // hits its target when it lands and then hands the turn on. The bomb burns the block two cells
    // ahead of the general.
    [Fact]
    public void ArrowsAndTheBombHitWhereTheyLand()
    {
        var fight = StartFight();
        fight.Status = FightStatus.Fight;
        var archer = fight.PlayerArmy.Units.First(u => u.Type == FightUnitType.Archer);
        var corps = fight.PlayerArmy.BattleArmy.Corps;
        corps.Gold = 1;
        Assert.True(archer.SpendArrowGold());
        Assert.False(archer.SpendArrowGold());
        Assert.Equal(0, corps.Gold);

        archer.TargetUnit = fight.AIArmy.Units.Last();
        bool handedOn = false;
        new GameObject("FightArrow").AddComponent<BulletController>().FireArrow(archer, () => handedOn = true);
        var burnt = fight.AIArmy.Units[1];
        (burnt.Location, burnt.Amount) = (fight.PlayerArmy.Leader.Location + new Point(3, 1), 100);
        new GameObject("FightBomb").AddComponent<BulletController>().FireBomb(fight.PlayerArmy.Leader);
        PlayerLoop.RunFor(10);

        Assert.True(handedOn);
        Assert.True(archer.TargetUnit.Amount < 100);
        Assert.True(burnt.Amount < 100);
    }

    public class Parent : MonoBehaviour
    {
        public string Callback;
        public void SceneCallback(string scene) { Callback = scene; }
    }
}
