/*
 * Extension methods on FightArmy that manage its timed strategy effects, count its troops and
 * judge its state. UseStrategy checks and pays the strategy-point cost, rolls success for Stop and
 * Challenge, lets skills adjust success and duration, then adds the effect to this army or its
 * opponent and raises OnUseStragegy. RefreshStrategy counts every effect's turns down and drops
 * the ones that run out. Forward and backward directions flip on whether the corps is AI.
 */
using System;
using System.Linq;
using Game.Core;

namespace Game.Logic
{
    public static class FightArmyLogic
    {
        /// <summary>
        /// Raised directly at the end of each UseStrategy call that passes the cost check, so a
        /// handler must be attached before then.
        /// </summary>
        internal static event FightStrategyHandler OnUseStragegy;
        #region FightStrategy
        /// <summary>
        /// Matches the strategy under any unit type.
        /// </summary>
        public static bool HasStrategy(this FightArmy army, FightStrategy strategy)
        {
            return army.Strategies.Where(s => s.Strategy == strategy).Count() > 0;
        }

        /// <summary>
        /// Removes the strategy for every unit type at once.
        /// </summary>
        public static void RemoveStrategy(this FightArmy army, FightStrategy strategy)
        {
            army.Strategies.RemoveAll(s => s.Strategy == strategy);
        }

        public static void AddStrategy(this FightArmy army, FightUnitType unitType, FightStrategy strategy, int turns = 1)
        {
            // One entry per unit type and strategy pair: a repeat overwrites the turn count, even
            // with a lower one, instead of adding a duplicate.
            var existing = army.Strategies.Where(s => s.UnitType == unitType && s.Strategy == strategy).FirstOrDefault();
            if (existing == null)
            {
                army.Strategies.Add(new FightStrategyInfo(unitType, strategy, turns));
            }
            else
            {
                existing.Turns = turns;
            }
        }

        public static void UseStrategy(this FightArmy army, FightStrategy strategy)
        {
            var cost = SkillLogic.ApplyFightStrategyCost(army, strategy);
            // An army that can't pay gets no effect, spends nothing and raises no event.
            if (army.StrategyPoint < cost)
            {
                return;
            }
            var targetArmy = army.OpponentArmy;
            var success = true;
            switch (strategy)
            {
                case FightStrategy.Stop:
                    success = GameMath.Percentage(GameParams.FIGHT_STOP_POSSIBILITY);
                    break;
                case FightStrategy.Challenge:
                    success = CoreMethod.Fight_JudgeDuelSuccess(army, targetArmy);
                    break;
            }
            // Stop lasts the low turn count, every other strategy the high one.
            var turns = strategy == FightStrategy.Stop ? GameParams.FIGHT_STRATEGY_TURNS_LOW : GameParams.FIGHT_STRATEGY_TURNS_HIGH;
            SkillLogic.ApplyFightStrategyUse(army, strategy, ref success, ref turns);

            if (success)
            {
                // Stop and Challenge land on the opponent; Bomb, the bow strategies and Raise land
                // on this army; any other value adds no effect but is still paid for.
                switch (strategy)
                {
                    case FightStrategy.Stop:
                        targetArmy.AddStrategy(FightUnitType.General, strategy, turns);
                        break;
                    case FightStrategy.Bomb:
                        army.AddStrategy(FightUnitType.General, strategy, turns);
                        break;
                    case FightStrategy.LongBow:
                    case FightStrategy.FireArrow:
                        army.AddStrategy(FightUnitType.Archer, strategy, turns);
                        break;
                    case FightStrategy.Raise:
                        // Covers every unit type whose enum value lies from Cavary to Infantry.
                        for (FightUnitType type = FightUnitType.Cavary; type <= FightUnitType.Infantry; type++)
                        {
                            army.AddStrategy(type, strategy, turns);
                        }
                        break;
                    case FightStrategy.Challenge:
                        targetArmy.AddStrategy(FightUnitType.General, strategy, turns);
                        break;
                }
            }
            // The cost is paid whether or not the strategy succeeded.
            army.StrategyPoint -= cost;
            OnUseStragegy(army, strategy, success);
        }
        #endregion

        #region Units

        public static int GetUnitAmountByType(this FightArmy army, FightUnitType type, bool includeFlee = false)
        {
            // Flee units are left out unless includeFlee is true; dead units of the type are still
            // counted.
            return army.Units.Where(u => u.Type == type && (includeFlee || u.Status != FightUnitStatus.Flee)).Sum(u => u.Amount);
        }

        public static int GetArmyAmount(this FightArmy army, bool includeFlee = false)
        {
            // A captured or dead leader makes the whole army count as zero.
            if (army.Leader.Status == FightUnitStatus.Capture || army.Leader.Status == FightUnitStatus.Dead)
            {
                return 0;
            }
            return army.Units.Where(u => u.Type != FightUnitType.General && (includeFlee || u.Status != FightUnitStatus.Flee) && u.Status != FightUnitStatus.Dead).Sum(u => u.Amount);
        }

        #endregion

        public static FightUnitDirection GetForwardDirection(this FightArmy fightArmy)
        {
            return fightArmy.BattleArmy.Corps.IsAI ? FightUnitDirection.Left : FightUnitDirection.Right;
        }

        public static FightUnitDirection GetBackwardDirection(this FightArmy fightArmy)
        {
            return fightArmy.BattleArmy.Corps.IsAI ? FightUnitDirection.Right : FightUnitDirection.Left;
        }

        public static void RefreshStrategy(this FightArmy army)
        {
            // Walks backward so RemoveAt doesn't skip the next entry; an effect added with 1 turn
            // goes at the first refresh.
            for (var i = army.Strategies.Count - 1; i >= 0; i--)
            {
                army.Strategies[i].Turns--;
                if (army.Strategies[i].Turns <= 0)
                {
                    army.Strategies.RemoveAt(i);
                }
            }
        }

        public static bool IsWeak(this FightArmy army)
        {
            var general = army.BattleArmy.General;
            // The threshold is 200 minus Force plus a random amount; e.g. Force 80 gives 120 plus
            // GameMath.Rand(0, 40).
            return GetArmyAmount(army) < 200 - general.Force + GameMath.Rand(0, general.Force / 2);
        }

        public static bool IsLeaderDying(this FightArmy army)
        {
            var general = army.BattleArmy.General;
            // Compares with GameMath.Min of 20 + (100 - Force)/10 plus a random -5..5, and two
            // thirds of Stamina; e.g. Force 70 and Stamina 60 give 23 plus the roll against 40.
            return army.Leader.Amount <= GameMath.Min(new[] {20 + (100 - general.Force)/10 + GameMath.Rand(-5, 5), general.Stamina * 2/3});
        }

        internal delegate void FightStrategyHandler(FightArmy army, FightStrategy strategy, bool success);
    }
}
