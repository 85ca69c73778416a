/*
 * Drives siege battles through the game's logic and the Battle scene's buttons, checking stage,
 * turn, food, gold, positions and outcomes after each step. Each test builds a game with NewGame
 * and starts a battle in one of two ways: StartAttack performs attack order 8, and StartDefence
 * lets West's AI attack. The battle is then stepped either by calling battle logic directly
 * (Begin, BattleLogic.StartTurn) or by opening the scene and clicking through it (OpenBattleScene,
 * MyTurn, Click, Cast, Flee). Clicks advance PlayerLoop's simulated clock, so timed callbacks and
 * tween completions run before the next check, and the scene-driven tests call PlayerLoop.Reset
 * first. Army reads BattleLogic.Current, so it only works once a battle exists.
 */
using Game;
using Game.AI;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Point = Game.Data.Point;

namespace Game.Tests;

// J14 siege battle (and J6/J14b, its save and resume), on the shipped scenario: East (1, the
// player: 东城 1, 东乡 2) against West (3: 西城 4, 西乡 5); the one battlefield is 32x20, castle (16,9).
public class BattleJobsTests : IDisposable
{
    /// <summary>
    /// OpenBattleScene and SaveAndResume set the static session, so it is cleared after every test
    /// so that the next test does not start with it.
    /// </summary>
    public void Dispose() { SecurityHelper.Session = null; }

    static GamePlay NewGame()
    {
        // The setting is loaded before the start, and the 1 passed to TestGame.Start makes East,
        // kingdom 1, the player's side.
        GameInstance.LoadSetting();
        return TestGame.Start(1);
    }

    /// <summary>
    /// The helpers cast the ids to short to match GameData's getters, so tests can write plain ints
    /// such as G(9) or C(5).
    /// </summary>
    static General G(int id) => GameData.GetGeneralById((short)id);
    static City C(int id) => GameData.GetCityById((short)id);

    /// <summary>Order 8 from 东乡 on 西乡 with 东将甲 (2) leading 东将丙 (9), as DominationController performs it.</summary>
    static Battle StartAttack(int leader = 2, Action<GamePlay> before = null)
    {
        var play = NewGame();
        // The before action runs on the fresh game ahead of the order; HeroTaskTurn uses it to
        // start a month first.
        before?.Invoke(play);
        // The leader is placed in city 2, the city the order is issued from, so any general id can
        // lead, including the king 1 in the tests that pass leader 1.
        G(leader).CityId = 2;
        // NeedFood 1000 and NeedGold 300 become the attacking corps' stock;
        // AttackOrderStartsASiegeWithTheArmiesDeployed expects the corps at (1000, 300) and city
        // 2's food down from 2000 to 1000.
        new Command(C(2), GameData.GetOrderById(8))
        {
            CurrentGeneral = G(leader), TargetCity = C(5), TargetGenerals = new[] { G(9) }, NeedFood = 1000, NeedGold = 300,
        }.Perform();
        // After Perform the new battle is read back from BattleLogic.Current, which the tests
        // expect to be at the Deployment stage.
        return BattleLogic.Current;
    }

    /// <summary>West's AI attacks 东乡 while it is weakly held by its leader alone; 东将丙 (9) is back in time, and the player picks him to defend (Main.StartPlayerDefendBattle).</summary>
    static Battle StartDefence()
    {
        var play = NewGame();
        play.Year += 2;
        G(9).CityId = 1;
        G(2).Army = 100;
        Battle b = null;
        // The AI call may return null, so it is retried up to 5000 times until it yields a battle;
        // if it never does, b stays null and the next call fails.
        for (int i = 0; i < 5000 && b == null; i++)
            b = AIMethod.Kingdom_AttackOtherKingdomCity(GameData.GetKingdomById(3));
        G(9).CityId = 2;
        // The city's leader comes first and 9 is the extra pick; the defence test expects the
        // defending armies in that order, with the leader on the castle tile.
        BattleLogic.StartMyDefenceBattle(b, C(2).GetLeader(), new[] { G(9) });
        return b;
    }

    /// <summary>Deploy pressed: BattleController.StartBattle and its task callback.</summary>
    static void Begin(Battle b)
    {
        // The order of steps is Starting, then the AI's commands, then DefenceTurn. The defender
        // acts first, so after Begin the current side is Defence.
        b.Stage = BattleStage.Starting;
        AIMethod.Battle_InitAICommand();
        b.Stage = BattleStage.DefenceTurn;
    }

    /// <summary>The Battle scene as the host lays it out; its scripts need a session.</summary>
    static Transform OpenBattleScene()
    {
        // The session is set before the scene loads, and one simulated second is run before the
        // command panel is looked up by its path.
        SecurityHelper.Session = new GameSession();
        TestGame.Load("Battle");
        PlayerLoop.RunFor(1);
        return GameObject.Find("BattleRoot/Battle/BattleCommand").transform;
    }

    /// <summary>A panel of BattleRoot/Battle (BattleInstance.BattleField is its Map/Viewport/BattleField).</summary>
    static Transform Panel(string path) => BattleInstance.BattleField.parent.parent.parent.Find(path);

    /// <summary>
    /// Seconds is how long the simulated clock runs after the click: 30 where the AI plays its turn
    /// in between (deploy, a wait's confirm), 5 for most confirms, and 1 by default.
    /// </summary>
    static void Click(Transform commands, string button, float seconds = 1) => TestGame.Click(commands.Find(button), seconds);

    /// <summary>A click on the field as a player gives it: the army's own button, or the tile drawn at the point's place.</summary>
    static void Click(BattleArmy army) => Click(BattleInstance.BattleField.GetComponentsInChildren<BattleArmyController>().Single(c => c.Army == army).transform);
    /// <summary>
    /// The tile is found by where it is drawn, within one unit of the point's field position;
    /// Single throws when no tile or more than one matches, so a missing or doubled tile fails the
    /// test.
    /// </summary>
    static void Click(Point point) => Click(Enumerable.Range(0, BattleInstance.BattleField.childCount).Select(BattleInstance.BattleField.GetChild)
        .Single(t => t.name.StartsWith("BattleFieldTile") && Vector2.Distance(t.localPosition, BattleFieldLogic.GetBattleFieldPosition(point)) < 1));
    static void Click(Transform button) => TestGame.Click(button);

    /// <summary>A siege on screen, deployed, on the player's first turn with the army selected.</summary>
    static Transform MyTurn(out Battle b, int leader = 2, Action<GamePlay> before = null)
    {
        // The clock is reset before the battle and scene are set up, as in the other scene-driven
        // tests.
        PlayerLoop.Reset();
        b = StartAttack(leader, before);
        var commands = OpenBattleScene();
        // Deploy gives the AI defender its turn first; 30 seconds cover it, after which the stage
        // must be AttackTurn.
        Click(commands, "btnDeployment", 30);
        Assert.Equal(BattleStage.AttackTurn, b.Stage);
        Army(7).Location = new Point(17, 8);    // back by the castle, out of reach for the AI's next turn
        // Later clicks on command buttons act on the leader unless a test selects another army.
        BattleInstance.SelectBattleArmy(Army(leader));
        return commands;
    }

    /// <summary>A strategy picked from its button in the menu (BattleStrategyController), its target clicked, confirmed; true when the target lost soldiers.</summary>
    static bool Cast(Transform commands, BattleArmy caster, BattleArmy target, BattleStrategy strategy)
    {
        // The caster is clicked before the strategy button, and the target must already be Marked
        // (in range for that strategy) before it is clicked.
        Click(caster);
        Click(commands, "btnStrategy");
        Click(Panel("BattleStrategy/Strategy" + (int)strategy));
        Assert.True(target.Marked);
        Click(target);
        // Soldiers are read just before confirming, so the result reflects only this cast's loss.
        var army = target.General.Army;
        Click(commands, "btnConfirm", 5);
        return target.General.Army < army;
    }

    /// <summary>Flee pressed, a city picked in the flee-city panel, confirmed.</summary>
    static void Flee(Transform commands, BattleArmy army, City city)
    {
        BattleInstance.SelectBattleArmy(army);
        Click(commands, "btnFlee");
        var panel = Panel("BattleFleeCitySelect");
        // Child 0 of the panel is skipped, and only entries that are shown and whose name contains
        // the city's name count; First throws if none does.
        Enumerable.Range(1, panel.childCount - 1).Select(panel.GetChild)
            .First(c => c.gameObject.activeSelf && c.Find("Name").GetComponent<Text>().text.Contains(city.Name))
            .GetComponent<Button>().onClick.Invoke();
        Click(commands, "btnConfirm", 5);
    }

    /// <summary>The player's leader 东将甲 on a field tile of the given kind, selected.</summary>
    static Transform OnTile(out Battle b, TerrainType terrain)
    {
        var commands = MyTurn(out b);
        var field = b.BattleField;
        // The first point of that terrain in GetAllPoints order; the army is set there directly
        // without walking, then selected again on its new tile.
        Army(2).Location = BattleFieldLogic.GetAllPoints().First(p => field.GetTerrainByPoint(p) == terrain);
        BattleInstance.SelectBattleArmy(Army(2));
        return commands;
    }

    /// <summary>My turn in the siege led by 东王 (1), begun the month the battlefield hero's (12) search task is made; no
    /// governor turns away that month, so 东乡 stays the player's to attack from.</summary>
    static Transform HeroTaskTurn(out Battle b)
    {
        // BetrayLevel is set to No only around StartMonth and put back right after, so the rest of
        // the test runs with the loaded level.
        var betray = GameInstance.BetrayLevel;
        return MyTurn(out b, 1, play => { GameInstance.BetrayLevel = GameLevelBetray.No; play.StartMonth(); GameInstance.BetrayLevel = betray; });
    }

    /// <summary>
    /// This finds the first army whose general has that id in the current battle; it throws if none
    /// matches.
    /// </summary>
    static BattleArmy Army(int generalId) => BattleLogic.Current.AllArmies.First(a => a.General.Data.Id == generalId);

    [Fact]
    public void AttackOrderStartsASiegeWithTheArmiesDeployed()
    {
        var b = StartAttack();

        Assert.Equal(BattleSide.Attack, b.PlayerSide);
        Assert.Equal(BattleStage.Deployment, b.Stage);
        Assert.Equal((1000, 300), (b.AttackCorps.Food, b.AttackCorps.Gold));
        // 2000 - 1000: city 2's food less the 1000 the order gave the corps.
        Assert.Equal(2000 - 1000, C(2).Food);
        Assert.Contains((short)5, GameData.CurrentPlay.CurrentMonthAttackCityIDs);
        // West's defence in order: its castle leader 4, then 7.
        Assert.Equal(new[] { 4, 7 }, b.DefendCorps.AllArmies.Select(a => (int)a.General.Data.Id));
        Assert.Equal(b.BattleField.CastleLocation, Army(4).Location);
        var attackPoints = BattleFieldLogic.GetAttackLocations(C(5), C(2));
        // Every attacker starts on an attack point from city 2 toward city 5.
        Assert.All(b.AttackCorps.AllArmies, a => Assert.Contains(a.Location, attackPoints));

        // After Begin, the AI's commands are set: the castle's leader holds it and the other army
        // falls back.
        Begin(b);
        Assert.Equal(BattleSide.Defence, BattleLogic.GetCurrentSide());
        Assert.Equal(BattleAICommand.Defence, Army(4).AICommand);
        Assert.Equal(BattleAICommand.Back, Army(7).AICommand);
    }

    [Fact]
    public void AIAttackOnMyCityStartsADefenceWithMyPicks()
    {
        var b = StartDefence();

        Assert.Equal(BattleSide.Defence, b.PlayerSide);
        Assert.Equal(C(2), b.TargetCity);
        // The defence lists the city's leader 2 first and the picked 9 second; 2 holds the castle
        // and 9 stands on one of city 2's defend points.
        Assert.Equal(new[] { 2, 9 }, b.DefendCorps.AllArmies.Select(a => (int)a.General.Data.Id));
        Assert.Equal(b.BattleField.CastleLocation, Army(2).Location);
        Assert.Contains(Army(9).Location, BattleFieldLogic.GetDefendPoints(C(2)));
        Assert.All(b.AttackCorps.AllArmies, a => Assert.NotNull(a.Location));
    }

    [Fact]
    public void DeployedBattleGivesTheAIDefenderItsTurnThenMine()
    {
        PlayerLoop.Reset();
        var b = StartAttack();
        var commands = OpenBattleScene();
        // Where 7 stood before deployment, kept to show that the AI moved it during its turn.
        var from = Army(7).Location;

        // Deployment: the second army clicked, then the tile on a free attack point.
        var free = BattleFieldLogic.GetAttackLocations(C(5), C(2)).First(p => BattleFieldLogic.GetArmyByPoint(p) == null);
        Click(Army(9));
        Click(free);
        Assert.Equal(free, Army(9).Location);
        Click(commands, "btnDeployment", 30);

        Assert.Equal(BattleStage.AttackTurn, b.Stage);
        Assert.NotEqual(from, Army(7).Location);
        // On the player's first turn each army starts with its corps' action points.
        Assert.Equal(b.AttackCorps.ActionPoint, Army(2).ActionPoint);
    }

    [Fact]
    public void MoveWalksToTheTileAndSpendsItsCost()
    {
        var commands = MyTurn(out var b);
        var ap = Army(2).ActionPoint;

        // The field has scrolled to the leader; the tile drawn on the farthest spot is clicked.
        Assert.NotEqual(Vector3.zero, BattleInstance.BattleField.localPosition);
        Click(commands, "btnMove");
        // The reachable tile with the highest cost, so the move must spend exactly that cost.
        var spot = BattleFieldLogic.FindPathForRange(Army(2)).OrderByDescending(s => s.Cost).First();
        Click(spot.SpotPoint);
        Click(commands, "btnConfirm", 5);

        Assert.Equal(spot.SpotPoint, Army(2).Location);
        Assert.Equal(ap - spot.Cost, Army(2).ActionPoint);
    }

    [Fact]
    public void MoveCostFollowsTheTerrainAndStopsAtEnemies()
    {
        var b = StartAttack();
        Begin(b);
        // EndTurn and then StartTurn(Attack) hand the move to the attacker without the scene.
        BattleLogic.EndTurn();
        BattleLogic.StartTurn(BattleSide.Attack);
        var me = Army(9);
        // 东将丙 (800 soldiers, more than half of the most) by the river column x=11 and the forest at (6..9,6..8).
        me.Location = new Point(12, 7);
        var cost = BattleFieldLogic.FindPathForRange(me).ToDictionary(s => s.SpotPoint, s => s.Cost);
        // Worked costs from (12,7): one step east onto plain costs 1 and one west into the river
        // costs 4; (9,7) adds 1 for (10,7) and 3 for the forest, 4 + 1 + 3 = 8.
        Assert.Equal(1, cost[new Point(13, 7)]);
        Assert.Equal(4, cost[new Point(11, 7)]);
        Assert.Equal(4 + 1 + 3, cost[new Point(9, 7)]);
        // Every listed tile costs at least 1 and no more than the army's points.
        Assert.All(cost.Values, c => Assert.InRange(c, 1, me.ActionPoint));

        // An enemy next to it pins it; a friend's tile is never a destination.
        Army(2).Location = new Point(12, 6);
        // Army 2 is on the same side as 9, so only its own tile drops out of the list.
        Assert.DoesNotContain(new Point(12, 6), BattleFieldLogic.FindPathForRange(me).Select(s => s.SpotPoint));
        Army(7).Location = new Point(12, 8);
        // Enemy 7 now stands beside 9, and no tile is left to move to.
        Assert.Empty(BattleFieldLogic.FindPathForRange(me));
    }

    [Fact]
    public void WaitEndsMyTurnAndTheAIPlaysItsOwn()
    {
        var commands = MyTurn(out var b);
        var turn = b.Turn;

        Click(commands, "btnWait");
        Click(commands, "btnConfirm", 30);

        Assert.Equal(BattleStage.AttackTurn, b.Stage);
        // One wait covers the AI's turn and brings back the player's, so Turn rises by 2.
        Assert.Equal(turn + 2, b.Turn);
    }

    [Fact]
    public void AttackStartsAFightAndItsEndCostsTheAttackerTwoPoints()
    {
        var commands = MyTurn(out var b);
        SceneManager.Register("Fight");     // the fight itself is left out: its end is taken below, as BattleController.SceneCallback does
        // (18,8) is next to 7 at (17,8), so the attack has a target alongside.
        Army(2).Location = new Point(18, 8);
        BattleInstance.SelectBattleArmy(Army(2));
        var ap = Army(2).ActionPoint;

        Click(commands, "btnAttack");
        Click(commands, "btnConfirm", 5);

        var fight = FightLogic.Current;
        Assert.Equal((Army(2), Army(7)), (fight.Attacker.BattleArmy, fight.Defender.BattleArmy));
        // The fight's end is applied by hand, and it must take exactly 2 points from the attacker.
        BattleInstance.EndFight(fight);
        Assert.Equal(ap - 2, Army(2).ActionPoint);

        // The enemy leader taken in a fight ends the battle.
        Army(4).Capture();
        // A new fight against the captured West leader 4 stands for taking him in a fight.
        BattleInstance.EndFight(new Fight(Army(2), Army(4)));
        Assert.Equal((BattleSide.Attack, BattleStage.Finalize), (b.WinSide, b.Stage));
    }

    [Fact]
    public void StrategyHurtsOnSuccessAndCostsItsPointsEitherWay()
    {
        var commands = MyTurn(out var b);
        var (caster, target) = (Army(9), Army(7));
        (target.Location, caster.Location) = (new Point(22, 10), new Point(25, 10));
        // The cost is read once and checked after the successful cast and again after the failed
        // one.
        var cost = CoreMethod.Battle_GetStrategyCost(caster, BattleStrategy.Fire);

        caster.General.Data.Intelligence = 200;
        var ap = caster.ActionPoint;
        Assert.True(Cast(commands, caster, target, BattleStrategy.Fire));
        Assert.Equal(ap - cost, caster.ActionPoint);

        // At the lowest odds (5%), by the least wit that knows fire, a cast fails, and then only its points are spent.
        caster.General.Data.Intelligence = 30;
        target.General.Data.Intelligence = 255;
        var hit = true;
        // With a 5% chance to hit, all 30 casts hitting has odds of 0.05^30, so a miss is
        // practically sure. ResetActionPoint refills the points before each try, so ap is the
        // value just before the last cast.
        for (int i = 0; i < 30 && hit; i++)
        {
            caster.Corps.ResetActionPoint();
            ap = caster.ActionPoint;
            hit = Cast(commands, caster, target, BattleStrategy.Fire);
        }
        Assert.False(hit);
        Assert.Equal(ap - cost, caster.ActionPoint);
    }

    [Fact]
    public void FireArrowsBurnNoMoreFoodThanIsLeft()
    {
        var commands = MyTurn(out var b);
        var (caster, target) = (Army(9), Army(4));
        (target.Location, caster.Location) = (new Point(22, 10), new Point(25, 10));
        (caster.General.Data.Intelligence, caster.General.Army, b.DefendCorps.Food) = (200, 1000, 10);

        Cast(commands, caster, target, BattleStrategy.FireArrow);
        Assert.Equal(0, b.DefendCorps.Food);
    }

    [Fact]
    public void StrategyNeedsItsTerrain()
    {
        var b = StartAttack();
        Begin(b);
        var (caster, target) = (Army(9), Army(7));
        // (13,7) is plain, just east of the river column; the targets below lie west of the
        // caster.
        caster.Location = new Point(13, 7);

        target.Location = new Point(12, 7);     // plain
        Assert.True(BattleStrategyLogic.CheckStrategyUsable(caster, target, BattleStrategy.Fire));
        Assert.False(BattleStrategyLogic.CheckStrategyUsable(caster, target, BattleStrategy.Water));
        target.Location = new Point(11, 7);     // river
        Assert.False(BattleStrategyLogic.CheckStrategyUsable(caster, target, BattleStrategy.Fire));
        Assert.True(BattleStrategyLogic.CheckStrategyUsable(caster, target, BattleStrategy.Water));
        target.Location = new Point(8, 7);      // forest
        Assert.True(BattleStrategyLogic.CheckStrategyUsable(caster, target, BattleStrategy.Trap));
        // Trap is usable on the forest tile, but TurnKill is expected to be refused against 4, the
        // castle's leader.
        Assert.False(BattleStrategyLogic.CheckStrategyUsable(caster, Army(4), BattleStrategy.TurnKill));

    }

    [Fact]
    public void AmbushWaitsInTheForestForAnEnemyToStepIn()
    {
        var b = StartAttack();
        Begin(b);
        var (caster, target) = (Army(9), Army(7));
        caster.General.Data.Intelligence = 99;
        target.Location = new Point(8, 7);

        // Laid on the caster's forest (the 4x3 wood at 6..9,6..8), it springs once on an enemy there.
        caster.Location = new Point(6, 6);
        var army = caster.General.Army;
        BattleStrategyLogic.CastStrategy(caster, BattleStrategyLogic.CalStrategyDamages(caster, caster, BattleStrategy.Ambush), BattleStrategy.Ambush);
        // Laying the ambush costs the caster 100 soldiers.
        Assert.Equal(army - 100, caster.General.Army);
        var traps = caster.GetDelayStrategies(BattleDelayStrategyType.Trigger);
        // 12 triggers: one for each tile of the 4x3 wood.
        Assert.Equal(12, traps.Length);
        // The trap on the target's tile, (8,7), is the one that springs.
        var trap = b.AttackCorps.GetDelayStrateges(BattleDelayStrategyType.Trigger).First(s => s.Location.Equals(target.Location));
        army = target.General.Army;
        b.Turn++;
        BattleStrategyLogic.CalculateDelayStrategy(trap, target);
        BattleStrategyLogic.FinalizeDelayStrategy(target, trap);
        Assert.True(target.General.Army < army);
        // Once one trap springs, the caster has no triggers left.
        Assert.Empty(caster.GetDelayStrategies(BattleDelayStrategyType.Trigger));
    }

    [Fact]
    public void FleeingGeneralLeavesAndAFleeingLeaderLosesTheBattle()
    {
        var commands = MyTurn(out var b);
        var food = b.AttackCorps.Food;

        // A general who flees leaves while the battle goes on; the leader fleeing next ends it in
        // the defence's favour.
        Flee(commands, Army(9), C(3));
        Assert.Equal((BattleArmyStatus.Flee, BattleStage.AttackTurn), (Army(9).Status, b.Stage));

        Flee(commands, Army(2), C(2));
        Assert.Equal(BattleSide.Defence, b.WinSide);
        Assert.Equal(BattleStage.End, b.Stage);
        Assert.Equal(C(3), G(9).GetCity());
        Assert.Equal(C(2), G(2).GetCity());
        // 1000 + food: city 2's food after the order (2000 - 1000) plus what the corps had left
        // when it fled back there.
        Assert.Equal(1000 + food, C(2).Food);
        // City 5 stays with West (3).
        Assert.Equal(3, C(5).KingdomId);

        Panel("BattleResult/Close").GetComponent<Button>().onClick.Invoke();
        // Closing the result panel sets the play's status to BattleToMain.
        Assert.Equal(GamePlayStatus.BattleToMain, GameData.CurrentPlay.Status);
    }

    [Fact]
    public void FieldShopSellsItsEquipmentForTheCorpsGold()
    {
        var commands = OnTile(out var b, TerrainType.Weapon);
        var copper = GameData.GetEquipmentById(9);

        Click(commands, "btnShop");
        // equipment9 is the button for equipment id 9, looked up as copper above.
        Panel("EquipmentSelect/equipment9").GetComponent<Button>().onClick.Invoke();
        Click(commands, "btnConfirm", 5);

        // 300 is the corps' gold from the order, less the price the player pays.
        Assert.Equal(300 - copper.PlayerPrice, b.AttackCorps.Gold);
        Assert.Equal(copper, G(2).GetArmor());
    }

    [Fact]
    public void FieldHospitalCuresForFiftyGold()
    {
        var commands = OnTile(out var b, TerrainType.Hopital);
        G(2).CurrentStamina = 10;

        Click(commands, "btnHospital");
        Click(commands, "btnConfirm", 5);

        // The cure costs 50 of the corps' 300 gold and restores full stamina.
        Assert.Equal(300 - 50, b.AttackCorps.Gold);
        Assert.Equal(G(2).Stamina, G(2).CurrentStamina);
    }

    [Fact]
    public void FieldSchoolRaisesIntelligence()
    {
        var commands = OnTile(out var b, TerrainType.School);
        var intelligence = G(2).Intelligence;

        Click(commands, "btnSchool");
        Click(commands, "btnConfirm", 5);

        // The school raises intelligence by 1 to 3.
        Assert.InRange(G(2).Intelligence, intelligence + 1, intelligence + 3);
    }

    [Fact]
    public void SideOutOfFoodRetreatsAtItsTurn()
    {
        var commands = MyTurn(out var b);
        // With only 10 food, the test expects the corps to run out at its next turn and the whole
        // side to flee.
        b.AttackCorps.Food = 10;

        Click(commands, "btnWait");
        Click(commands, "btnConfirm", 30);

        Assert.Equal(0, b.AttackCorps.Food);
        Assert.Equal((BattleSide.Defence, BattleStage.End), (b.WinSide, b.Stage));
        Assert.All(b.AttackCorps.AllArmies, a => Assert.Equal(BattleArmyStatus.Flee, a.Status));
    }

    [Fact]
    public void AttackerRetreatsAfterThirtyDays()
    {
        var commands = MyTurn(out var b);
        // At Turn 60, one more round makes 62, and the expected Date is then 31, which ends the
        // siege in the defence's favour.
        b.Turn = 60;

        Click(commands, "btnWait");
        Click(commands, "btnConfirm", 30);

        Assert.Equal(31, b.Date);
        Assert.Equal((BattleSide.Defence, BattleStage.End), (b.WinSide, b.Stage));
    }

    [Fact]
    public void DailyFoodIsPaidByTroopsOutsideTheCastle()
    {
        var b = StartAttack();
        Begin(b);
        // Turn is set to 2 before the turn starts, and the food of both corps is read as the base
        // for the checks below.
        b.Turn = 2;
        var (attack, defence) = (b.AttackCorps.Food, b.DefendCorps.Food);

        BattleLogic.StartTurn(BattleSide.Attack);
        // 700 + 800: the soldiers of 2 and 9, both out in the field.
        Assert.Equal(attack - CoreMethod.Battle_DailyArmyFood(700 + 800), b.AttackCorps.Food);

        // 西将乙 (600) holds the castle and eats nothing; 西将丙 (400) out in the field does.
        Army(7).Location = new Point(20, 8);
        BattleLogic.StartTurn(BattleSide.Defence);
        Assert.Equal(defence - CoreMethod.Battle_DailyArmyFood(400), b.DefendCorps.Food);
    }

    [Fact]
    public void SavedBattleResumesWhereItStopped()
    {
        var path = GameData.SAVE_PATH;
        // Saves go to a new temp folder, which finally deletes before restoring the old path, even
        // when a check fails.
        GameData.SAVE_PATH = Directory.CreateTempSubdirectory().FullName;
        try { SaveAndResume(); }
        finally
        {
            Directory.Delete(GameData.SAVE_PATH, true);
            GameData.SAVE_PATH = path;
        }
    }

    static void SaveAndResume()
    {
        var commands = MyTurn(out var b);
        // 9 is moved to a corner with 3 points spent, so the resumed values differ from a fresh
        // deployment.
        Army(9).Location = new Point(31, 0);
        Army(9).SpendActionPoint(3);
        // These values are taken just before saving and must be back unchanged after the resume.
        var (turn, food, cityFood, ap) = (b.Turn, b.AttackCorps.Food, C(2).Food, Army(9).ActionPoint);

        // The setting panel's battle save (SettingController.SaveBattle) and its confirm box; without a session it does nothing.
        Click(commands, "Setting");
        var setting = GameObject.Find("UI").transform.GetComponentsInChildren<SettingController>().Single();
        SecurityHelper.Session = null;
        setting.SaveBattle();
        Assert.Empty(GameObject.Find("UI").transform.GetComponentsInChildren<ConfirmBoxController>());
        SecurityHelper.Session = new GameSession();
        setting.SaveBattle();
        // A second save with a session opens exactly one confirm box, and its Yes writes the save.
        GameObject.Find("UI").transform.GetComponentsInChildren<ConfirmBoxController>().Single().transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
        Assert.True(GameData.HasBattleSave());

        // Title.LoadBattle, in a fresh start: its confirm box, then the Battle scene.
        TestGame.Load("Title");
        GameObject.Find("Title").GetComponent<Title>().LoadBattle();
        GameObject.Find("UI").transform.GetComponentsInChildren<ConfirmBoxController>().Single().transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
        // Three simulated seconds let the Battle scene load from the title before the resumed
        // battle is read.
        PlayerLoop.RunFor(3);
        var resumed = BattleLogic.Current;

        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        Assert.Equal((BattleStage.AttackTurn, turn), (resumed.Stage, resumed.Turn));
        Assert.Equal(new Point(31, 0), Army(9).Location);
        Assert.Equal((food, ap), (resumed.AttackCorps.Food, Army(9).ActionPoint));
        Assert.Equal(cityFood, C(2).Food);
        Assert.Equal(C(5), resumed.TargetCity);

        // and it goes on from there
        BattleInstance.SelectBattleArmy(Army(9));
        Click(GameObject.Find("BattleRoot/Battle/BattleCommand").transform, "btnWait");
        Click(GameObject.Find("BattleRoot/Battle/BattleCommand").transform, "btnConfirm", 30);
        // The resumed battle keeps playing: after one wait it is again the attacker's turn, two
        // turns later.
        Assert.Equal((BattleStage.AttackTurn, (short)(turn + 2)), (resumed.Stage, resumed.Turn));
    }

    [Fact]
    public void WonSiegeTakesTheCityItsCapturedGeneralsAndTheKing()
    {
        NewGame();
        G(3).CityId = 5;    // West's king visits 西乡 and defends it
        // This order has no CurrentGeneral set; 9 and 2, already in city 2, end up among its
        // generals.
        new Command(C(2), GameData.GetOrderById(8)) { TargetCity = C(5), TargetGenerals = new[] { G(9) }, NeedFood = 1000, NeedGold = 300 }.Perform();
        var b = BattleLogic.Current;
        Begin(b);
        // With West's king and city leader captured and the rest of the defence fleeing, the siege
        // is won.
        Army(3).Capture();
        Army(4).Capture();
        b.DefendCorps.Flee();

        BattleLogic.FinalizeBattle(b);

        var west = GameData.GetKingdomById(3);
        // City 5 now belongs to East (1) and is led by 2.
        Assert.Equal((1, 2), ((int)C(5).KingdomId, (int)C(5).LeaderId));
        // 2 and 9 from the attack, plus the captured 3 and 4, are now in city 5.
        Assert.Equal(new[] { 2, 3, 4, 9 }, C(5).GetGenerals().Select(g => (int)g.Id).OrderBy(i => i));
        // 7, who fled, ends up in city 4.
        Assert.Equal(C(4), G(7).GetCity());
        // West's new king is 6, and the kingdom goes on running.
        Assert.Equal(G(6), west.GetKing());
        Assert.Equal(KingdomStatus.Running, west.Status);
        Assert.Equal(1, G(9).Career.BattleWin);
    }

    [Fact]
    public void MyFallenKingIsSucceededByTheGeneralIChoose()
    {
        var commands = MyTurn(out var b, leader: 1);

        Army(1).Capture();
        // Capturing the king who leads the attack and ending a fight brings up the general pick,
        // where 5 is chosen.
        BattleInstance.EndFight(new Fight(Army(1), Army(7)));
        Panel("GeneralSelect/general5").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.RunFor(5);

        var east = GameData.GetKingdomById(1);
        Assert.Equal(G(5), east.GetKing());
        Assert.Equal((BattleSide.Defence, BattleStage.End), (b.WinSide, b.Stage));
        // The captured king 1 is now with West (3).
        Assert.Equal(3, G(1).GetKingdom().Id);
    }

    [Fact]
    public void SearchOnTheHiddenGeneralsTileWinsHimForTheKing()
    {
        var commands = HeroTaskTurn(out var b);
        var hero = b.TaskArmy;
        Assert.Equal(BattleArmyStatus.Hidden, hero.Status);

        // Stopped by a false report, he searches a wood where the hero is not: after the hint he still may only wait.
        BattleStrategyLogic.CastStrategy(Army(7), BattleStrategyLogic.CalStrategyDamages(Army(7), Army(1), BattleStrategy.False), BattleStrategy.False);
        Army(1).Location = BattleFieldLogic.GetAllPoints().First(p => p != hero.Location && b.BattleField.GetTerrainByPoint(p) == TerrainType.Forest);
        BattleInstance.SelectBattleArmy(Army(1));
        Click(commands, "btnSearch", 8);
        Assert.False(commands.Find("btnMove").gameObject.activeSelf);
        Assert.True(commands.Find("btnWait").gameObject.activeSelf);

        // Standing on the hero's own tile, the search succeeds.
        Army(1).Location = hero.Location;
        BattleInstance.SelectBattleArmy(Army(1));
        Click(commands, "btnSearch");
        Click(commands, "btnConfirm", 5);

        Assert.Equal(Game.Data.TaskStatus.Success, b.BattleTask.Status);
        Assert.Equal((GeneralStatus.Employed, C(2)), (G(12).Status, G(12).GetCity()));
        Assert.Equal(BattleArmyStatus.Active, hero.Status);
        // The hero found by the search stands one tile from the searcher.
        Assert.Equal(1, Point.Distance(hero.Location, Army(1).Location));
    }

    // The hero found while armies stand on every tile beside the searcher takes the nearest free one.
    [Fact]
    public void HeroFoundAmidArmiesTakesTheNearestFreeTile()
    {
        var commands = HeroTaskTurn(out var b);
        var hero = b.TaskArmy;
        G(6).CityId = 5;    // 西将甲 comes to help: with him four armies stand around the hero's wood
        BattleLogic.ReinforceFromCity();
        Army(1).Location = hero.Location;
        var around = BattleFieldLogic.GetAroundPoints(hero.Location);
        // Zip pairs each surrounding point with one other active army until either list ends; the
        // next check confirms that every point was filled.
        foreach (var (point, army) in around.Zip(b.AllActiveArmies.Where(a => a != Army(1))))
            army.Location = point;
        Assert.All(around, p => Assert.NotNull(BattleFieldLogic.GetArmyByPoint(p)));

        BattleInstance.SelectBattleArmy(Army(1));
        Click(commands, "btnSearch");
        Click(commands, "btnConfirm", 5);

        Assert.Equal(BattleArmyStatus.Active, hero.Status);
        // The hero stands two tiles away: the nearest free tile once the ring around him is full.
        Assert.Equal(2, Point.Distance(hero.Location, Army(1).Location));
        // Only the searcher stays on the hero's tile.
        Assert.Single(b.AllArmies, a => a.Location == hero.Location);
    }

    // A message shown while the last is still being typed replaces it: an empty one runs its callback once.
    [Fact]
    public void AMessageShownWhileAnotherIsTypedRunsItsCallbackOnce()
    {
        MyTurn(out _);
        BattleInstance.ShowOnlyMessage("大人,请下达本回合命令");
        // 0.2 seconds in, the first message is still being typed.
        PlayerLoop.RunFor(0.2f);
        var calls = 0;
        BattleInstance.ShowOnlyMessage(callback: () => calls++);
        // Three simulated seconds let the empty message finish, so calls counts its callback.
        PlayerLoop.RunFor(3);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void AIDefenderIsReinforcedFromItsCityNextToTheCastle()
    {
        var b = StartAttack();
        Begin(b);
        G(6).CityId = 5;    // 西将甲 arrives in 西乡 during the siege

        var joined = BattleLogic.ReinforceFromCity();

        Assert.Equal(new[] { G(6) }, joined.Select(a => a.General.Data));
        // The new army stands one tile from the castle.
        Assert.Equal(1, Point.Range(joined[0].Location, b.BattleField.CastleLocation));
        // A second call adds nobody, because 6 is already on the field.
        Assert.Empty(BattleLogic.ReinforceFromCity());
    }

    [Fact]
    public void FieldServicesRefuseWhatTheCorpsCannotPayOrNeed()
    {
        var commands = OnTile(out var b, TerrainType.Hopital);
        Click(commands, "btnHospital");
        Click(commands, "btnConfirm", 5);       // not hurt: nothing spent
        // A healthy general is not cured, and the gold stays at 300.
        Assert.Equal(300, b.AttackCorps.Gold);

        b.AttackCorps.Gold = 49;
        G(2).CurrentStamina = 10;
        BattleInstance.SelectBattleArmy(Army(2));
        Click(commands, "btnHospital");
        // With 49 gold, one short of the cure's 50, Confirm is hidden and stamina stays at 10.
        Assert.False(commands.Find("btnConfirm").gameObject.activeSelf);
        Assert.Equal(10, G(2).CurrentStamina);

        Army(2).Location = BattleFieldLogic.GetAllPoints().First(p => b.BattleField.GetTerrainByPoint(p) == TerrainType.Weapon);
        BattleInstance.SelectBattleArmy(Army(2));
        Click(commands, "btnShop");
        Panel("EquipmentSelect/equipment9").GetComponent<Button>().onClick.Invoke();
        Click(commands, "btnConfirm", 5);
        // The shop does not sell either: gold stays at 49 and the armour is not item 9.
        Assert.Equal(49, b.AttackCorps.Gold);
        Assert.NotEqual(9, G(2).GetArmor().Id);
    }

    [Fact]
    public void AttackAndStrategyNeedPointsAndATargetInReach()
    {
        var commands = MyTurn(out var b);
        Click(commands, "btnAttack");           // no enemy alongside
        Assert.False(commands.Find("btnConfirm").gameObject.activeSelf);

        Army(2).Location = new Point(18, 8);
        Army(2).ActionPoint = 1;
        BattleInstance.SelectBattleArmy(Army(2));
        Click(commands, "btnAttack");           // one point is not enough
        Assert.False(commands.Find("btnConfirm").gameObject.activeSelf);

        // Fire on 西将丙 in the open: one point is short of its cost, and one tile beyond the range is out of reach.
        Army(7).Location = new Point(22, 10);
        Army(2).Location = new Point(23, 10);
        BattleInstance.SelectBattleArmy(Army(2));
        BattleStrategyLogic.CurrentStrategy = BattleStrategy.Fire;
        // The strategy is set directly and its range shown without the menu; 2 at (23,10) is
        // expected to fail to mark 7.
        BattleInstance.ShowStrategyRangeSelection();
        Assert.False(Army(7).Marked);

        var caster = Army(9);
        var range = CoreMethod.Battle_GetStrategyCastRange(caster);
        // For example, with range 3, the caster at x = 26 does not mark 7 and at x = 25 it does.
        foreach (var (x, reach) in new[] { (22 + range + 1, false), (22 + range, true) })
        {
            caster.Location = new Point(x, 10);
            BattleInstance.SelectBattleArmy(caster);
            BattleInstance.ShowStrategyRangeSelection();
            Assert.Equal(reach, Army(7).Marked);
        }
    }

    [Fact]
    public void StoppedArmyCanOnlyWaitTillItsStopWearsOff()
    {
        var commands = MyTurn(out var b);
        Army(2).Location = new Point(8, 7);
        BattleStrategyLogic.CastStrategy(Army(7), BattleStrategyLogic.CalStrategyDamages(Army(7), Army(2), BattleStrategy.False), BattleStrategy.False);
        Army(7).Capture();      // so that only the castle's leader, who holds, is left to the AI

        // The loop runs once for each remaining debuff turn plus one: a debuff with 2 turns left
        // takes 3 waits.
        for (var turns = Army(2).GetDelayStrategy(BattleDelayStrategyType.Debuff).Turn; turns >= 0; turns--)
        {
            BattleInstance.SelectBattleArmy(Army(2));
            Assert.False(commands.Find("btnMove").gameObject.activeSelf);
            Click(commands, "btnWait");
            Click(commands, "btnConfirm", 30);
        }

        Assert.Null(Army(2).GetDelayStrategy(BattleDelayStrategyType.Debuff));
        BattleInstance.SelectBattleArmy(Army(2));
        Assert.True(commands.Find("btnMove").gameObject.activeSelf);
    }

    [Fact]
    public void AIAttackerMarchesOnTheCastleInItsTurn()
    {
        PlayerLoop.Reset();
        var b = StartDefence();
        var commands = OpenBattleScene();
        // Deploy leaves the stage at DefenceTurn, the player's; 5 seconds are run here.
        Click(commands, "btnDeployment", 5);
        Assert.Equal(BattleStage.DefenceTurn, b.Stage);
        var castle = b.BattleField.CastleLocation;
        var distance = Point.Distance(b.AttackCorps.Leader.Location, castle);

        BattleInstance.SelectBattleArmy(Army(2));
        Click(commands, "btnWait");
        Click(commands, "btnConfirm", 30);

        // Turn 3: the player's wait, then the AI's turn, then the player's turn again.
        Assert.Equal((BattleStage.DefenceTurn, (short)3), (b.Stage, b.Turn));
        // During its turn the attacker's leader moved closer to the castle.
        Assert.True(Point.Distance(b.AttackCorps.Leader.Location, castle) < distance);
    }
}
