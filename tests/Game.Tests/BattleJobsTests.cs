using Game;
using Game.AI;
using Game.Core;
using Game.Data;
using Game.Logic;

namespace Game.Tests;

// J14 siege battle (and J6/J14b, its save and resume), on the shipped scenario: East (1, the
// player: 东城 1, 东乡 2) against West (3: 西城 4, 西乡 5); the one battlefield is 32x20, castle (16,9).
public class BattleJobsTests : IDisposable
{
    public void Dispose() { SecurityHelper.Session = null; }

    static GamePlay NewGame()
    {
        GameInstance.LoadSetting();
        GameData.InitGameData(true);
        GameData.StartGamePlay(GameData.GetScenarioById(1), Difficulty.Pawn);
        GameData.CurrentPlay.NewGame(GameData.GetKingdomById(1));
        return GameData.CurrentPlay;
    }

    static General G(int id) => GameData.GetGeneralById((short)id);
    static City C(int id) => GameData.GetCityById((short)id);

    /// <summary>Order 8 from 东乡 on 西乡 with 东将甲 (2) leading 东将丙 (9), as DominationController performs it.</summary>
    internal static Battle StartAttack()
    {
        NewGame();
        new Command(C(2), GameData.GetOrderById(8))
        {
            TargetCity = C(5), TargetGenerals = new[] { G(9) }, NeedFood = 1000, NeedGold = 300,
        }.Perform();
        return BattleLogic.Current;
    }

    /// <summary>West's AI attacks 东乡, weakly held by its leader alone, and the player defends with him (Main.StartPlayerDefendBattle).</summary>
    static Battle StartDefence()
    {
        var play = NewGame();
        play.Year += 2;
        G(9).CityId = 1;
        G(2).Army = 100;
        Battle b = null;
        for (int i = 0; i < 5000 && b == null; i++)
            b = AIMethod.Kingdom_AttackOtherKingdomCity(GameData.GetKingdomById(3));
        BattleLogic.StartMyDefenceBattle(b, C(2).GetLeader(), new General[0]);
        return b;
    }

    /// <summary>Deploy pressed: BattleController.StartBattle and its task callback.</summary>
    static void Begin(Battle b)
    {
        b.Stage = BattleStage.Starting;
        AIMethod.Battle_InitAICommand();
        b.Stage = BattleStage.DefenceTurn;
    }

    static BattleArmy Army(int generalId) => BattleLogic.Current.AllArmies.First(a => a.General.Data.Id == generalId);

    /// <summary>The AI side's turn: BattleController.PlayBattleTurn/NextAIBattleArmy, and the moves BattleFieldController makes.</summary>
    static void PlayAITurn()
    {
        var b = BattleLogic.Current;
        BattleLogic.ReinforceFromCity();
        AIMethod.Battle_CalculateAICommand();
        for (BattleArmy a; b.Stage != BattleStage.Finalize && (a = AIMethod.Battle_PerformAICommand()) != null;)
        {
            if (a.AIStatus == BattleAIStatus.Flee)
            {
                a.Flee(null);
                if (a.IsLeader) a.Corps.Flee(null);
            }
            else if ((a.AIStatus == BattleAIStatus.March || a.AIStatus == BattleAIStatus.Charge) && a.Destination != null)
            {
                var path = new Stack<Point>();
                for (var s = a.Destination; s.ParentPathSpot != null; s = s.ParentPathSpot) path.Push(s.SpotPoint);
                while (path.Count > 0 && b.Stage != BattleStage.Finalize)
                {
                    a.Location = path.Pop();
                    if (a.Corps.Side == BattleSide.Attack && a.Terrain == TerrainType.Castle) b.DefendCorps.Flee(null);
                }
                a.SpendActionPoint(a.Destination.Cost);
            }
            else if (a.AIStatus == BattleAIStatus.Cast)
                BattleStrategyLogic.CastStrategy(a, BattleStrategyLogic.CalStrategyDamages(a, a.TargetArmy, a.AIStrategy), a.AIStrategy);
            else if (a.AIStatus == BattleAIStatus.Attack)
                a.SpendActionPoint(2);
        }
    }

    [Fact]
    public void AttackOrderStartsASiegeWithTheArmiesDeployed()
    {
        var b = StartAttack();

        Assert.Equal(BattleSide.Attack, b.PlayerSide);
        Assert.Equal(BattleStage.Deployment, b.Stage);
        Assert.Equal((1000, 300), (b.AttackCorps.Food, b.AttackCorps.Gold));
        Assert.Equal(2000 - 1000, C(2).Food);
        Assert.Contains((short)5, GameData.CurrentPlay.CurrentMonthAttackCityIDs);
        Assert.Equal(new[] { 4, 7 }, b.DefendCorps.AllArmies.Select(a => (int)a.General.Data.Id));
        Assert.Equal(b.BattleField.CastleLocation, Army(4).Location);
        var attackPoints = BattleFieldLogic.GetAttackLocations(C(5), C(2));
        Assert.All(b.AttackCorps.AllArmies, a => Assert.Contains(a.Location, attackPoints));

        // Deployment: a tile click moves the army; Deploy starts the defence turn with the AI's orders.
        Army(9).Location = attackPoints.First(p => BattleFieldLogic.GetArmyByPoint(p) == null);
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
        Assert.Equal(new[] { 2 }, b.DefendCorps.AllArmies.Select(a => (int)a.General.Data.Id));
        Assert.Equal(b.BattleField.CastleLocation, Army(2).Location);
        Assert.All(b.AttackCorps.AllArmies, a => Assert.NotNull(a.Location));
    }
}
