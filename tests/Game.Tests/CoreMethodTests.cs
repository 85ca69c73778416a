/*
 * Checks three formulas on a game started with kingdom 3 as the player: the experience threshold
 * that raises a level and the caps that a huge grant stops at, the strategy success rate clamped
 * between its bounds, and duel damage that follows force. Every test calls Start first, so the
 * shared game data it reads comes from a freshly started game.
 */
using Game;
using Game.Core;
using Game.Data;
using Game.Logic;

namespace Game.Tests;

// The formulas of Game.Core.CoreMethod that the jobs rest on, on the shipped scenario.
public class CoreMethodTests
{
    static GamePlay Start()
    {
        GameInstance.LoadSetting();
        return TestGame.Start(3);
    }

    [Fact]
    public void ExperienceRaisesTheLevelAtItsThreshold()
    {
        Start();
        var general = GameData.GetGeneralById(6);
        int level = general.Level;
        // Experience still missing to the next level, found as the next level's threshold minus
        // what the general holds. One point short must leave the level unchanged, and the last
        // point must raise it.
        int need = CoreMethod.General_GetExperienceByLevel(level + 1) - general.Experience;

        general.General_GetExperience(need - 1);
        Assert.Equal(level, general.Level);
        general.General_GetExperience(1);
        Assert.Equal(level + 1, general.Level);

        // A grant far beyond every threshold must stop at both the maximum level and the maximum
        // experience.
        general.General_GetExperience(int.MaxValue / 2);
        Assert.Equal(GameParams.GENERAL_MAX_LEVEL, general.Level);
        Assert.Equal(GameParams.GENERAL_MAX_EXPERIENCE, general.Experience);
    }

    [Fact]
    public void StrategySuccessRateStaysBetweenItsBounds()
    {
        Start();
        var data = new BattleCorpsData(BattleSide.Attack, 100, 100, 2, new short[] { 2 });
        BattleLogic.StartMyAttackBattle(data, GameData.GetCityById(5));
        var caster = BattleLogic.Current.AttackCorps.Leader;
        var target = BattleLogic.Current.DefendCorps.Leader;

        caster.General.Data.Intelligence = 150;
        target.General.Data.Intelligence = 1;
        // A wide intelligence gap in the caster's favour must hit the upper bound exactly, and the
        // reverse gap the lower bound. The close pair in between must fall strictly inside the
        // bounds.
        Assert.Equal(GameParams.BATTLE_STRATEGY_MAX_SUCCESS, CoreMethod.Battle_StrategySuccessRate(caster, target, BattleStrategy.Fire));
        caster.General.Data.Intelligence = 60;
        target.General.Data.Intelligence = 70;
        var rate = CoreMethod.Battle_StrategySuccessRate(caster, target, BattleStrategy.Fire);
        Assert.InRange(rate, GameParams.BATTLE_STRATEGY_MIN_SUCCESS + 1, GameParams.BATTLE_STRATEGY_MAX_SUCCESS - 1);
        caster.General.Data.Intelligence = 1;
        target.General.Data.Intelligence = 150;
        Assert.Equal(GameParams.BATTLE_STRATEGY_MIN_SUCCESS, CoreMethod.Battle_StrategySuccessRate(caster, target, BattleStrategy.Fire));
    }

    [Fact]
    public void DuelDamageFollowsTheTwoGeneralsForce()
    {
        Start();
        var strong = GameData.GetGeneralById(6);
        var weak = GameData.GetGeneralById(5);
        Duel.CreateDuel(new GeneralWrapper(strong, new List<GeneralBuff>(), false), new GeneralWrapper(weak, new List<GeneralBuff>(), true));
        var duel = Duel.Current;
        foreach (var side in duel.AllGenerals)
            side.CommandDamageRate[DuelCommand.Attack].AttackHitRate = 100;

        Assert.True(CoreMethod.Duel_GetDamage(duel.LeftGeneral, duel.RightGeneral, DuelCommand.Attack, out int hard, out _));
        Assert.True(CoreMethod.Duel_GetDamage(duel.RightGeneral, duel.LeftGeneral, DuelCommand.Attack, out int soft, out _));
        Assert.True(hard > soft && soft > 0);
    }
}
