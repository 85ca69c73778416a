using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Logic;
using GameFramework;
using BattleStrategy = Game.Data.BattleStrategy;

namespace Game.Core
{
    /// <summary>
    /// 游戏规则与公式
    /// </summary>
    public static class CoreMethod
    {
        #region AI

        /// <summary>
        /// Raises a rate for AI kingdoms by 10% per difficulty step above Pawn; the player's
        /// kingdom keeps the rate as it is.
        /// </summary>
        public static float AI_Kingdom_AdjustRate(Kingdom kingdom, float rate)
        {
            return kingdom.IsAI() ? rate * (1f + (GameDifficulty.RateSmallToBig - 1) * 0.1f) : rate;
        }

        /// <summary>
        /// Lowers a rate (costs, caution) for AI kingdoms by 10% per difficulty step above Pawn.
        /// </summary>
        public static float AI_Kingdom_ReduceRate(Kingdom kingdom, float rate)
        {
            return kingdom.IsAI() ? rate * (1f - (GameDifficulty.RateSmallToBig - 1) * 0.1f) : rate;
        }

        /// <summary>
        /// Rolls the adjusted rate as a probability in [0, 1]; a rate of 1 or more always passes.
        /// </summary>
        public static bool AI_Kingdom_Posible(Kingdom kingdom, float rate)
        {
            return GameMath.Percentage(AI_Kingdom_AdjustRate(kingdom, rate));
        }

        /// <summary>
        /// The lowest flag index below KINGDOM_ACTIVE_MAX that no running kingdom holds.
        /// </summary>
        public static int AllocateNewKingdomFlagIndex()
        {
            var used = GameData.GetAllActiveKingdoms().Select(k => k.FlagIndex).ToList();
            for (int i = 0; i < GameParams.KINGDOM_ACTIVE_MAX; i++)
            {
                if (!used.Contains(i))
                    return i;
            }
            return GameMath.Rand(0, GameParams.KINGDOM_ACTIVE_MAX - 1);
        }

        #endregion

        #region Army

        /// <summary>
        /// The number of cavalry units (1..4) a general's property value supports in a fight.
        /// </summary>
        public static int Army_AmountBaseFactor(int property)
        {
            return GameMath.Clamp(property / 25, 1, 4);
        }

        #endregion

        #region Battle

        /// <summary>
        /// The corps' action points for a turn: 10 and 2 for each active army; an AI corps gets
        /// AI_BATTLE_ACTIONPOINT_ADDRATE more for each difficulty step above Pawn.
        /// </summary>
        public static short Battle_ActionPoint(BattleCorps corps)
        {
            int armies = corps.ActiveArmies.Length;
            if (armies == 0)
                return 0;
            float point = 10 + 2 * armies;
            if (corps.IsAI)
                point *= 1 + GameParams.AI_BATTLE_ACTIONPOINT_ADDRATE * (GameDifficulty.RateSmallToBig - 1);
            return (short)point;
        }

        /// <summary>
        /// A siege ruins the city's farm, commerce and population, up to
        /// BATTLE_LOSE_RESOURCE_RATE when the battle lasts BATTLE_MAX_DAY days.
        /// </summary>
        public static void Battle_CityRuin(Battle battle)
        {
            var city = battle.TargetCity;
            float rate = GameParams.BATTLE_LOSE_RESOURCE_RATE * GameMath.Clamp(battle.Date, 0, GameParams.BATTLE_MAX_DAY) / GameParams.BATTLE_MAX_DAY;
            city.Farm -= (int)(city.Farm * rate);
            city.Commerce -= (int)(city.Commerce * rate);
            city.Population -= (int)(city.Population * rate);
        }

        /// <summary>
        /// Generals a corps may hold, with or without its leader.
        /// </summary>
        public static int Battle_CorpsMaxGenerals(bool includeLeader)
        {
            return includeLeader ? GameParams.BATTLE_MAX_GENERAL : GameParams.BATTLE_MAX_GENERAL - 1;
        }

        /// <summary>
        /// One food a day for every hundred soldiers or part of a hundred.
        /// </summary>
        public static int Battle_DailyArmyFood(int army)
        {
            return army <= 0 ? 0 : (army + GameParams.GENERAL_UNIT_AMOUNT - 1) / GameParams.GENERAL_UNIT_AMOUNT;
        }

        /// <summary>
        /// A month is the longest battle, BATTLE_MAX_DAY days.
        /// </summary>
        public static int Battle_MonthlyArmyFood(int army)
        {
            return Battle_DailyArmyFood(army) * GameParams.BATTLE_MAX_DAY;
        }

        /// <summary>
        /// The connected city of the same kingdom with the most force; failing that, a connected
        /// neutral city; null when there is none.
        /// </summary>
        public static City Battle_GetBestRetreatCity(City city)
        {
            var cities = city.GetConnectedCities();
            return cities.Where(c => c.KingdomId == city.KingdomId).OrderByDescending(c => c.ForceScore).FirstOrDefault()
                ?? cities.Where(c => c.KingdomId == KingdomId.Neutral).OrderByDescending(c => c.DevelopmentScore).FirstOrDefault();
        }

        /// <summary>
        /// Strategies learnt by intelligence (plus level); Hit and Rock by force. Skills add more.
        /// </summary>
        public static IEnumerable<BattleStrategy> Battle_GetStrategiesByGeneral(GeneralWrapper general)
        {
            int intelligence = general.Intelligence + general.Level;
            int force = general.Force + general.Level;
            var strategies = new List<BattleStrategy>();
            if (intelligence >= 30) strategies.Add(BattleStrategy.Fire);
            if (intelligence >= 40) strategies.Add(BattleStrategy.Trap);
            if (force >= 60) strategies.Add(BattleStrategy.Hit);
            if (intelligence >= 50) strategies.Add(BattleStrategy.False);
            if (intelligence >= 50) strategies.Add(BattleStrategy.Water);
            if (intelligence >= 60) strategies.Add(BattleStrategy.FireArrow);
            if (intelligence >= 60) strategies.Add(BattleStrategy.TurnKill);
            if (intelligence >= 70) strategies.Add(BattleStrategy.Together);
            if (intelligence >= 80) strategies.Add(BattleStrategy.Befriend);
            if (force >= 80) strategies.Add(BattleStrategy.Rock);
            if (intelligence >= 80) strategies.Add(BattleStrategy.Chain);
            if (intelligence >= 85) strategies.Add(BattleStrategy.Ambush);
            if (intelligence >= 90) strategies.Add(BattleStrategy.Flood);
            if (intelligence >= 70) strategies.Add(BattleStrategy.CrossBow);
            SkillLogic.ApplyBattleStrategies(general, strategies);
            return strategies.Distinct().ToList();
        }

        /// <summary>
        /// BATTLE_STRATEGY_MIN_RANGE, one more at intelligence 80 and another at 90
        /// (BATTLE_STRATEGY_MAX_RANGE); skills may add to it.
        /// </summary>
        public static int Battle_GetStrategyCastRange(BattleArmy army)
        {
            int range = GameMath.Clamp(GameParams.BATTLE_STRATEGY_MIN_RANGE + (army.General.Intelligence - 70) / 10,
                GameParams.BATTLE_STRATEGY_MIN_RANGE, GameParams.BATTLE_STRATEGY_MAX_RANGE);
            return SkillLogic.ApplyBattleStrategyCastRange(army, range);
        }

        /// <summary>
        /// Action points of a strategy: stronger strategies cost more; skills may lower it.
        /// </summary>
        public static short Battle_GetStrategyCost(BattleArmy army, BattleStrategy strategy)
        {
            int cost;
            switch (strategy)
            {
                case BattleStrategy.Hit: cost = 3; break;
                case BattleStrategy.False:
                case BattleStrategy.Together: cost = 5; break;
                case BattleStrategy.Befriend:
                case BattleStrategy.Chain:
                case BattleStrategy.Ambush: cost = 6; break;
                case BattleStrategy.Flood: cost = 7; break;
                case BattleStrategy.Flame:
                case BattleStrategy.Voodoo:
                case BattleStrategy.Thunder: cost = 8; break;
                default: cost = 4; break;
            }
            return (short)SkillLogic.ApplyBattleStrategyCost(army, strategy, cost);
        }

        /// <summary>
        /// Points to step onto a terrain: open ground 1, forest and passes 2, mountain, river and
        /// moat 3; an adapted army type pays 1 on its own terrain, and an army over half strength
        /// pays 1 more on rough ground. NoWay can never be entered.
        /// </summary>
        public static int Battle_MoveActionPoint(ArmyType armyType, int army, TerrainType terrain)
        {
            int cost;
            switch (terrain)
            {
                case TerrainType.NoWay: return 999;
                case TerrainType.Forest: cost = armyType == ArmyType.Mountain ? 1 : 2; break;
                case TerrainType.Pass: cost = 2; break;
                case TerrainType.Mounain: cost = armyType == ArmyType.Mountain ? 1 : 3; break;
                case TerrainType.River:
                case TerrainType.Moat: cost = armyType == ArmyType.Navy ? 1 : 3; break;
                default: cost = 1; break;
            }
            if (cost > 1 && army > GameParams.GENERAL_MAX_ARMY / 2)
                cost++;
            return cost;
        }

        /// <summary>
        /// True when the corps' food will not last its active soldiers to the end of the battle.
        /// </summary>
        public static bool Battle_ShortOfFood(BattleCorps corps)
        {
            int daysLeft = GameMath.Clamp(GameParams.BATTLE_MAX_DAY - corps.Battle.Date, 1, GameParams.BATTLE_MAX_DAY);
            return corps.Food < Battle_DailyArmyFood(corps.TotalActiveArmy) * daysLeft;
        }

        /// <summary>
        /// 50% (Befriend: 100 less the target's loyalty) plus the intelligence fix, kept between
        /// BATTLE_STRATEGY_MIN_SUCCESS and MAX_SUCCESS; the skill rules then have the last word.
        /// </summary>
        public static int Battle_StrategySuccessRate(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            int rate = strategy == BattleStrategy.Befriend ? 100 - target.General.Loyal : 50;
            rate += Battle_StrategySuccessRateIntelligenceFix(caster.General.Intelligence, target.General.Intelligence);
            rate = GameMath.Clamp(rate, GameParams.BATTLE_STRATEGY_MIN_SUCCESS, GameParams.BATTLE_STRATEGY_MAX_SUCCESS);
            SkillLogic.ApplyBattleStrategySuccessRate(caster, target, strategy, ref rate);
            return rate;
        }

        /// <summary>
        /// Every BATTLE_STRATEGY_SUCCESS_INTELLIGENCE_FIX points of intelligence gap move the
        /// success rate by 5%.
        /// </summary>
        public static int Battle_StrategySuccessRateIntelligenceFix(int casterIntelligence, int targetIntelligence)
        {
            return (casterIntelligence - targetIntelligence) * 5 / GameParams.BATTLE_STRATEGY_SUCCESS_INTELLIGENCE_FIX;
        }

        #endregion

        #region City

        /// <summary>
        /// One food a month for every hundred soldiers; soldiers the food cannot feed desert.
        /// Returns the food eaten.
        /// </summary>
        public static int City_ArmyFoodProvision(int army, int food, out int armyLost)
        {
            int need = Battle_DailyArmyFood(army);
            int eaten = GameMath.Min(need, GameMath.Clamp(food));
            armyLost = eaten < need ? GameMath.Clamp(army - eaten * GameParams.GENERAL_UNIT_AMOUNT) : 0;
            return eaten;
        }

        /// <summary>
        /// 20 gold a hundred soldiers.
        /// </summary>
        public static int City_RecruitFee(int army)
        {
            return army / 5;
        }

        /// <summary>
        /// Soldiers the gold can pay for, in hundreds; a gold of 0 means all the city's gold.
        /// </summary>
        public static int City_CanRecruitArmy(this City city, int gold)
        {
            int spend = gold == 0 ? city.Gold : GameMath.Clamp(gold, 0, city.Gold);
            return spend * 5 / GameParams.GENERAL_UNIT_AMOUNT * GameParams.GENERAL_UNIT_AMOUNT;
        }

        /// <summary>
        /// Soldiers still missing to fill every general to GENERAL_MAX_ARMY, less the reserve.
        /// </summary>
        public static int City_NeedArmy(this City city)
        {
            return GameMath.Clamp(city.GetGenerals().Sum(g => GameParams.GENERAL_MAX_ARMY - g.Army) - city.Redif);
        }

        /// <summary>
        /// A search by the general: a general without a post in the city, gold, food, a treasure
        /// or nothing (Resource.Empty). Chances and amounts grow with morality and intelligence.
        /// Nothing is added to the city here.
        /// </summary>
        public static Resource City_Search(this City city, General general)
        {
            if (general == null)
                return Resource.Empty;
            var candidates = GameData.GetActiveGenerals().Where(g => g.CityId == city.Id &&
                (g.Status == GeneralStatus.Started || g.Status == GeneralStatus.Dismissed)).ToArray();
            if (candidates.Length > 0 && GameMath.Rate((general.Morality + general.Intelligence) / 4))
            {
                var found = GameMath.RandomItem(candidates);
                return new GeneralResource
                {
                    General = found,
                    RecruitmentFee = found.Status == GeneralStatus.Dismissed ? 0 : (found.Level - 1) * 20,
                };
            }
            var resource = new CityResource();
            switch (GameMath.Possibility(general.Intelligence, general.Morality, 5, GameMath.Clamp(100 - (general.Morality + general.Intelligence) / 2, 10, 100)))
            {
                case 0: resource.Gold = (GameMath.Rand(10, 10 + general.Intelligence) + city.Commerce / 20) / 10 * 10; break;
                case 1: resource.Food = (GameMath.Rand(10, 10 + general.Morality) + city.Farm / 20) / 10 * 10; break;
                case 2: resource.Treasure = 1; break;
                default: return Resource.Empty;
            }
            SkillLogic.AppleCitySearch(city, general, resource);
            return resource;
        }

        /// <summary>
        /// 50 to 100 gold: the more moral the general, the cheaper the people work for him.
        /// </summary>
        public static int City_DevelopmentFee(this General general)
        {
            return 50 + (100 - GameMath.Clamp(general.Morality, 0, 100)) / 2;
        }

        public static int City_Farm(this General general, int fee)
        {
            return Develop(general, DevelopmentType.Farm, fee, fee * DevelopPower(general) / 300 + GameMath.Rand(1, 5));
        }

        public static int City_Commercial(this General general, int fee)
        {
            return Develop(general, DevelopmentType.Commerial, fee, fee * DevelopPower(general) / 300 + GameMath.Rand(1, 5));
        }

        public static int City_AntiDisaster(this General general, int fee)
        {
            return Develop(general, DevelopmentType.AntiDisaster, fee, fee * DevelopPower(general) / 2000 + 1);
        }

        public static int City_AddPopulation(this General general, int fee)
        {
            return Develop(general, DevelopmentType.Population, fee, fee * DevelopPower(general) / 5);
        }

        /// <summary>
        /// Rule the leader wins by giving the people gold, food or treasure, scaled by his
        /// morality; the caller adds it to the city.
        /// </summary>
        public static int City_AddRule(this General leader, CityResource resource)
        {
            return GameMath.Clamp(ResourceValue(resource) * leader.Morality / 2000, 0, GameParams.CITY_MAX_RULE);
        }

        /// <summary>
        /// Morality counts twice and intelligence once.
        /// </summary>
        static int DevelopPower(General general)
        {
            return (general.Morality * 2 + general.Intelligence) / 3;
        }

        static int ResourceValue(CityResource resource)
        {
            return resource.Gold + resource.Food / 2 + resource.Treasure * 100;
        }

        /// <summary>
        /// Applies a development to the general's city after the skill rules: the fee is taken
        /// from the city's gold and the rule rises a little. Returns the real gain; a stat
        /// already at its maximum gains nothing and costs nothing.
        /// </summary>
        static int Develop(General general, DevelopmentType type, int fee, int develop)
        {
            var city = general.GetCity();
            int ruleAdd = DevelopPower(general) / 50;
            SkillLogic.ApplyCityDevelopment(type, general, ref develop, ref fee, ref ruleAdd);
            int before = DevelopValue(city, type);
            SetDevelopValue(city, type, before + develop);
            int gain = DevelopValue(city, type) - before;
            if (gain <= 0)
                return 0;
            city.Gold -= fee;
            city.Rule += ruleAdd;
            return gain;
        }

        static int DevelopValue(City city, DevelopmentType type)
        {
            switch (type)
            {
                case DevelopmentType.Commerial: return city.Commerce;
                case DevelopmentType.Population: return city.Population;
                case DevelopmentType.AntiDisaster: return city.AntiDisaster;
                default: return city.Farm;
            }
        }

        static void SetDevelopValue(City city, DevelopmentType type, int value)
        {
            switch (type)
            {
                case DevelopmentType.Commerial: city.Commerce = value; break;
                case DevelopmentType.Population: city.Population = value; break;
                case DevelopmentType.AntiDisaster: city.AntiDisaster = value; break;
                default: city.Farm = value; break;
            }
        }

        #endregion

        #region Duel

        /// <summary>
        /// The general flees when a roll on force and stamina against the opponent's succeeds.
        /// </summary>
        public static void Duel_Flee(DuelGeneral general, DuelGeneral opponent)
        {
            int rate = 50 + (general.General.Force - opponent.General.Force) + (general.General.CurrentStamina - opponent.General.CurrentStamina) / 2;
            if (GameMath.Rate(GameMath.Clamp(rate, 10, 90)))
                general.Status = FightUnitStatus.Flee;
        }

        /// <summary>
        /// A base of 8 points a turn (the skill rules count on it) plus one per 20 force.
        /// </summary>
        public static int Duel_GetActionPoint(DuelGeneral general)
        {
            return DuelActionPoint(general.General);
        }

        public static int Duel_GetActionPoint(FightArmy army)
        {
            return DuelActionPoint(army.General);
        }

        static int DuelActionPoint(GeneralWrapper general)
        {
            return 8 + general.Force / 20;
        }

        /// <summary>
        /// Hit chance and damage of a duel command from both generals' force, through the
        /// command's damage rates and the skill rules. Returns false when the blow is blocked;
        /// back is the recoil the attacker takes from heavy and critical blows.
        /// </summary>
        public static bool Duel_GetDamage(DuelGeneral attacker, DuelGeneral defender, DuelCommand command, out int damage, out int back)
        {
            damage = back = 0;
            var attackRate = attacker.CommandDamageRate[command];
            var defenceRate = defender.CommandDamageRate[command];
            int force = attacker.General.Force, opForce = defender.General.Force;
            int hit = command == DuelCommand.Heavy ? 70 : command == DuelCommand.Ctritical ? 50 : 90;
            hit = defenceRate.CalDefenceHitRate(attackRate.CalAttackHitRate(hit + (force - opForce) / 2));
            if (!GameMath.Rate(hit))
                return false;
            int power = command == DuelCommand.Heavy ? 30 : command == DuelCommand.Ctritical ? 45 : 20;
            damage = power * force / GameMath.Max(force + opForce, 1) * GameMath.Rand(90, 110) / 100;
            damage = defenceRate.CalDefenceDamage(attackRate.CalAttackDamage(damage));
            back = command == DuelCommand.Heavy ? damage / 10 : command == DuelCommand.Ctritical ? damage / 4 : 0;
            SkillLogic.ApplyDuelDamage(attacker, defender, command, ref damage, ref back);
            back = GameMath.Clamp(back);
            return true;
        }

        /// <summary>
        /// rate: the chance to win the opponent over, from the force gap, his lost stamina and
        /// his loyalty. On success he surrenders, or flees if he is a king or loyal (90+).
        /// </summary>
        public static FightUnitStatus Duel_Induce(DuelGeneral general, DuelGeneral opponent, out float rate)
        {
            var op = opponent.General;
            rate = GameMath.Clamp((general.General.Force - op.Force) / 100f
                + (1f - op.CurrentStamina / (float)GameMath.Max(op.Stamina, 1)) / 2f
                + (100 - op.Loyal) / 200f, 0f, 1f);
            if (!GameMath.Percentage(rate))
                return FightUnitStatus.Active;
            return op.Data.IsKing || op.Loyal >= 90 ? FightUnitStatus.Flee : FightUnitStatus.Capture;
        }

        #endregion

        #region Event

        /// <summary>
        /// 10-20% of the city, less what its anti-disaster holds back; skills may halve it.
        /// </summary>
        public static float Event_DisasterLossRate(City city)
        {
            float rate = (GameParams.CITY_EXTRA_LOSSRATE + GameMath.Rand(0f, GameParams.CITY_EXTRA_LOSSRATE)) * (100 - city.AntiDisaster) / 100f;
            SkillLogic.ApplyDisasterLossRate(city, ref rate);
            return rate;
        }

        /// <summary>
        /// CITY_RIOT_LOSSRATE scaled by the people's discontent, plus up to CITY_EXTRA_LOSSRATE.
        /// </summary>
        public static float Event_RiotLossRate(City city)
        {
            return GameParams.CITY_RIOT_LOSSRATE * (100 - city.Rule) / 100f + GameMath.Rand(0f, GameParams.CITY_EXTRA_LOSSRATE);
        }

        /// <summary>
        /// The yearly tax: commerce and population at CITY_GOLD_GAIN_RATE, weighed by rule.
        /// </summary>
        public static int Event_GainGold(City city)
        {
            int gain = (int)((city.Commerce * 4 + city.Population / 100) * GameParams.CITY_GOLD_GAIN_RATE * (50 + city.Rule) / 100f);
            SkillLogic.ApplyCityGainTax(city, ref gain);
            return gain;
        }

        /// <summary>
        /// The yearly harvest: farm and population at CITY_FOOD_GAIN_RATE, weighed by rule.
        /// </summary>
        public static int Event_GainFood(City city)
        {
            return (int)((city.Farm * 4 + city.Population / 100) * GameParams.CITY_FOOD_GAIN_RATE * (50 + city.Rule) / 100f);
        }

        /// <summary>
        /// Each city's monthly chance of the season's disaster, CITY_DISASTER_RATE per difficulty
        /// step.
        /// </summary>
        public static bool Event_OccurDisaster()
        {
            return GameMath.Percentage(GameParams.CITY_DISASTER_RATE * GameDifficulty.RateSmallToBig);
        }

        /// <summary>
        /// Riots only break out under 50 rule: 0.2% a month for each point below.
        /// </summary>
        public static bool Event_OccurRiot(City city)
        {
            return GameMath.Rate((50 - city.Rule) * 2, 1000);
        }

        #endregion

        #region Fight

        /// <summary>
        /// A fleeing general loses up to FIGHT_FLEE_STAMINA stamina.
        /// </summary>
        public static void Fight_FleeDamage(GeneralWrapper general)
        {
            general.CurrentStamina -= GameMath.Rand(GameParams.FIGHT_FLEE_STAMINA / 2, GameParams.FIGHT_FLEE_STAMINA);
        }

        /// <summary>
        /// A fallen leader escapes instead of dying with a fifth of his force as chance, or
        /// always when generals never die; skills may change the chance.
        /// </summary>
        public static bool Fight_FleeFromDead(GeneralWrapper general)
        {
            int rate = GameInstance.GeneralNeverDie ? 100 : general.Force / 5;
            SkillLogic.ApplyFightFleeFromDeadRate(general, ref rate);
            return GameMath.Rate(rate);
        }

        /// <summary>
        /// A hundred soldiers deal 20 by equal force, the general's own unit 30; cavalry hits
        /// harder and archers softer, and an army on its own terrain gains
        /// FIGHT_ADVANTAGE_TERRAIN_RATE percent.
        /// </summary>
        public static int Fight_GetBaseDamage(FightUnit attacker, FightUnit defender)
        {
            int force = attacker.Army.General.Force, opForce = defender.Army.General.Force;
            int damage = attacker.Type == FightUnitType.General ? 30 : attacker.Amount / 5;
            if (attacker.Type == FightUnitType.Cavary) damage = GameMath.UpdateByPercent(damage, 20);
            if (attacker.Type == FightUnitType.Archer) damage = GameMath.UpdateByPercent(damage, -20);
            damage = damage * (force + 50) / (opForce + 50);
            if (attacker.Army.BattleArmy.InAdvantageTerrain(attacker.Army.CurrentFight.Terrain))
                damage = GameMath.UpdateByPercent(damage, GameParams.FIGHT_ADVANTAGE_TERRAIN_RATE);
            return GameMath.Max(damage, 1);
        }

        /// <summary>
        /// A bomb burns a third of the caster's intelligence, give or take; a general takes half.
        /// </summary>
        public static int Fight_GetBombDamage(FightUnit attacker, FightUnit defender)
        {
            int damage = attacker.Army.General.Intelligence * GameMath.Rand(20, 40) / 100;
            return defender.Type == FightUnitType.General ? damage / 2 : damage;
        }

        /// <summary>
        /// damage: the base damage ±10% through both sides' damage rates and the skill rules;
        /// returnDamage: the defender's counter, half its own base damage, when it stands next to
        /// the attacker.
        /// </summary>
        public static void Fight_GetDamage(FightUnit attacker, FightUnit defender, out int damage, out int returnDamage)
        {
            damage = GameMath.UpdateByPercent(Fight_GetBaseDamage(attacker, defender), GameMath.Rand(-10, 10));
            damage = attacker.Army.UnitDamageRate[attacker.Type].CalAttackDamage(damage);
            damage = defender.Army.UnitDamageRate[defender.Type].CalDefenceDamage(damage);
            damage = SkillLogic.ApplyFightDamage(attacker, defender, damage);
            returnDamage = Point.Distance(attacker.Location, defender.Location) <= 1 ? Fight_GetBaseDamage(defender, attacker) / 2 : 0;
            returnDamage = GameMath.Clamp(SkillLogic.ApplyFightReturnDamage(attacker, defender, damage, returnDamage));
        }

        /// <summary>
        /// The general at the back, ten unit places ahead of him, on the player's (left) side;
        /// mirrored for the AI.
        /// </summary>
        public static Point[] Fight_GetFormatPoints(FightFormat format, bool isAI)
        {
            int[] xy;
            switch (format)
            {
                case FightFormat.Snake: xy = new[] { 1, 4, 3, 0, 3, 1, 3, 2, 3, 3, 3, 4, 3, 5, 3, 6, 3, 7, 3, 8, 2, 4 }; break;
                case FightFormat.Taper: xy = new[] { 1, 4, 6, 4, 5, 3, 5, 5, 4, 2, 4, 4, 4, 6, 3, 1, 3, 3, 3, 5, 3, 7 }; break;
                case FightFormat.Fish: xy = new[] { 1, 4, 5, 4, 4, 1, 4, 3, 4, 5, 4, 7, 3, 2, 3, 4, 3, 6, 2, 3, 2, 5 }; break;
                case FightFormat.Castle: xy = new[] { 1, 4, 3, 0, 3, 2, 3, 4, 3, 6, 3, 8, 2, 1, 2, 3, 2, 5, 2, 7, 2, 4 }; break;
                default: xy = new[] { 1, 4, 5, 0, 4, 1, 3, 2, 3, 6, 4, 7, 5, 8, 2, 3, 2, 5, 3, 4, 4, 4 }; break;
            }
            var points = new Point[xy.Length / 2];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Point(isAI ? GameParams.FIGHT_FIELD_WIDTH - 1 - xy[i * 2] : xy[i * 2], xy[i * 2 + 1]);
            return points;
        }

        public static int Fight_GetStrategyCost(FightStrategy strategy)
        {
            switch (strategy)
            {
                case FightStrategy.Challenge: return 2;
                case FightStrategy.Stop:
                case FightStrategy.LongBow: return 3;
                case FightStrategy.Bomb: return 6;
                default: return 4;
            }
        }

        /// <summary>
        /// One point for every ten intelligence; skills may add or cap it.
        /// </summary>
        public static int Fight_GetStrategyPoint(FightArmy army)
        {
            return SkillLogic.ApplyFightStrategyPoint(army, army.General.Intelligence / 10);
        }

        /// <summary>
        /// Unit places by type, FIGHT_MAX_UNIT in all: cavalry from force (or another property,
        /// by skill), archers from intelligence, the rest infantry. In a castle there is no
        /// cavalry and half are archers.
        /// </summary>
        public static Dictionary<FightUnitType, int> Fight_GetUnitCountByType(GeneralWrapper general, bool inCastle)
        {
            int total = GameParams.FIGHT_MAX_UNIT;
            int cavalry = inCastle ? 0 : SkillLogic.ApplyAmountFactor(general, Army_AmountBaseFactor(general.Force));
            int archer = inCastle ? total / 2 : GameMath.Clamp(general.Intelligence / 25, 1, 4);
            return new Dictionary<FightUnitType, int>
            {
                { FightUnitType.Cavary, cavalry },
                { FightUnitType.Archer, archer },
                { FightUnitType.Infantry, total - cavalry - archer },
            };
        }

        /// <summary>
        /// The challenged general accepts a duel by the challenger's force against his own
        /// intelligence; skills may raise the chance.
        /// </summary>
        public static bool Fight_JudgeDuelSuccess(FightArmy army, FightArmy target)
        {
            int rate = GameMath.Clamp(50 + (army.General.Force - target.General.Intelligence) / 2, 5, 95);
            return GameMath.Rate(SkillLogic.ApplyFightDuelSuccessRate(army.General, target.General, rate));
        }

        #endregion

        #region General

        /// <summary>
        /// A study brings 1-3 intelligence, more the further the general is below
        /// GENERAL_CANSTUDY_INTELLIGENCE.
        /// </summary>
        public static int General_AddIntelligence(General general)
        {
            return GameMath.Rand(1, 3) + GameMath.Clamp(GameParams.GENERAL_CANSTUDY_INTELLIGENCE - general.Intelligence) / 20;
        }

        /// <summary>
        /// The battle school: 1-3 intelligence up to the form's limit. Returns the new
        /// intelligence.
        /// </summary>
        public static int General_DeepStudy(General general)
        {
            int limit = General_GetPropertyLimitByForm(general.Form);
            general.Intelligence = GameMath.Max(general.Intelligence, GameMath.Min(general.Intelligence + GameMath.Rand(1, 3), limit));
            return general.Intelligence;
        }

        /// <summary>
        /// 50 gold and one more for each point of intelligence.
        /// </summary>
        public static int General_StudyFee(General general)
        {
            return 50 + general.Intelligence;
        }

        /// <summary>
        /// BATTLE_HOSPITAL_FEE, 10 more for each difficulty step above Pawn.
        /// </summary>
        public static int General_CureFee()
        {
            return GameParams.BATTLE_HOSPITAL_FEE + 10 * (GameDifficulty.RateSmallToBig - 1);
        }

        /// <summary>
        /// Loyalty a reward wins, by its worth and the king's morality. An empty reward (an
        /// exile) gives -1, which the caller takes as a dismissal.
        /// </summary>
        public static int General_AddLoyal(this General king, CityResource resource)
        {
            if (resource.IsNothing())
                return -1;
            return GameMath.Clamp(ResourceValue(resource) * king.Morality / 500, 0, 100);
        }

        /// <summary>
        /// The highest loyalty the general can have under this king: 100 less half their misfit.
        /// </summary>
        public static int General_TopLoyal(this General general, General king)
        {
            return general == king ? 100 : 100 - GeneralLogic.GetFitnessWithOther(general, king) / 2;
        }

        /// <summary>
        /// Adds morality up to GENERAL_CANIMPROVE_MORALITY; a fraction counts as its chance of
        /// one more point.
        /// </summary>
        public static void General_AddMorality(this General general, float value)
        {
            if (value <= 0 || general.Morality >= GameParams.GENERAL_CANIMPROVE_MORALITY)
                return;
            int add = (int)value + (GameMath.Percentage(value - (int)value) ? 1 : 0);
            general.Morality = GameMath.Min(general.Morality + add, GameParams.GENERAL_CANIMPROVE_MORALITY);
        }

        /// <summary>
        /// Monthly gold: one, and one more for every two levels.
        /// </summary>
        public static int General_Salary(this General general)
        {
            return 1 + general.Level / 2;
        }

        /// <summary>
        /// Loyalty lost for a month without salary: less the higher the morality.
        /// </summary>
        public static int General_DownLoyalNoSalary(this General general)
        {
            return GameMath.Clamp((100 - general.Morality) / 10 + 1, 1, 10);
        }

        /// <summary>
        /// Adds experience up to GENERAL_MAX_EXPERIENCE; each level threshold reached raises the
        /// level (to GENERAL_MAX_LEVEL) and the force by one, up to the form's limit.
        /// </summary>
        public static void General_GetExperience(this General general, int experience)
        {
            general.Experience = GameMath.Clamp(general.Experience + experience, 0, GameParams.GENERAL_MAX_EXPERIENCE);
            while (general.Level < GameParams.GENERAL_MAX_LEVEL && general.Experience >= General_GetExperienceByLevel(general.Level + 1))
            {
                general.Level++;
                general.Force = GameMath.Max(general.Force, GameMath.Min(general.Force + 1, General_GetPropertyLimitByForm(general.Form)));
            }
        }

        /// <summary>
        /// Experience needed for a level: 800 × (level - 1)², so level 12 needs 96800.
        /// </summary>
        public static int General_GetExperienceByLevel(int level)
        {
            int l = GameMath.Clamp(level, 1, GameParams.GENERAL_MAX_LEVEL) - 1;
            return l * l * 800;
        }

        /// <summary>
        /// A general refuses a kingdom he bears a grudge against (relationship at half the
        /// minimum or below).
        /// </summary>
        public static bool General_CanRecruitByKingdom(General general, Kingdom kingdom)
        {
            return kingdom != null && general.GetRelationshipWithKingdom(kingdom) > GameParams.GENERAL_KINGDOM_RELATIONSHIP_MIN / 2;
        }

        public static int General_GetPropertyLimitByForm(GeneralForm form)
        {
            switch (form)
            {
                case GeneralForm.God: return GameParams.GENERAL_MAX_PROPERTY_HIGH1;
                case GeneralForm.Ghost: return GameParams.GENERAL_MAX_PROPERTY_HIGH2;
                case GeneralForm.Boss: return GameParams.GENERAL_MAX_PROPERTY_HIGH3;
                default: return GameParams.GENERAL_MAX_PROPERTY_LOW;
            }
        }

        /// <summary>
        /// The reverse of a level up: one force less, never below 1.
        /// </summary>
        public static void General_ReduceForcePerLevel(General general)
        {
            general.Force = GameMath.Max(general.Force - 1, 1);
        }

        /// <summary>
        /// Loyalty the target loses to sowing discord: 0 when the roll on intelligence gap and
        /// the target's loyalty fails, else 1-5 plus a tenth of the intelligence lead.
        /// </summary>
        public static int General_Sow(General general, General target)
        {
            int rate = 50 + (general.Intelligence - target.Intelligence) - (target.Loyal - 50) / 2;
            if (!GameMath.Rate(GameMath.Clamp(rate, 5, 95)))
                return 0;
            return GameMath.Rand(1, 5) + GameMath.Clamp(general.Intelligence - target.Intelligence) / 10;
        }

        #endregion

        #region Kingdom

        /// <summary>
        /// The target agrees by the envoy's intelligence and morality against its ambition, never
        /// for a kingdom the coalition targets; it asks gold and food by its strength against
        /// ours.
        /// </summary>
        public static bool Kingdom_AskAlliance(Kingdom kingdom, Kingdom target, General operater, out CityResource requirement)
        {
            requirement = new CityResource();
            if (kingdom == target || kingdom.IsAlliance(target) || kingdom.IsTarget())
                return false;
            int rate = (operater.Intelligence + operater.Morality) / 4 + (100 - target.Ambitious) / 4;
            if (!GameMath.Rate(GameMath.Clamp(rate, 5, 95)))
                return false;
            requirement.Gold = GameMath.Clamp(100 * target.Score / GameMath.Max(kingdom.Score, 1), 100, 1000) / 10 * 10;
            requirement.Food = requirement.Gold / 2;
            return true;
        }

        /// <summary>
        /// A new kingdom for the king, with the city as its capital; null when KINGDOM_ACTIVE_MAX
        /// kingdoms already run.
        /// </summary>
        public static Kingdom Kingdom_Create(General king, City city)
        {
            if (GameData.GetAllActiveKingdoms().Length >= GameParams.KINGDOM_ACTIVE_MAX)
                return null;
            var kingdoms = GameData.GetAllKingdoms();
            short id = (short)(kingdoms.Length == 0 ? 1 : kingdoms.Max(k => k.Id) + 1);
            var kingdom = new Kingdom(id, king) { FlagIndex = AllocateNewKingdomFlagIndex() };
            GameData.CurrentPlay.AddKingdom(kingdom);
            king.CityId = city.Id;
            king.Status = GeneralStatus.Employed;
            king.Loyal = 100;
            city.KingdomId = id;
            city.LeaderId = king.Id;
            return kingdom;
        }

        /// <summary>
        /// Command books a month: 3 for one city, one more for every two more cities.
        /// </summary>
        public static int Kingdom_GetCommandCount(int cityCount)
        {
            return 2 + (cityCount + 1) / 2;
        }

        /// <summary>
        /// 统治度
        /// </summary>
        public static int Kingdom_GetDominationRate(Kingdom kingdom)
        {
            int cities = GameData.GetAllCities().Length;
            int force = GameData.GetAllActiveKingdoms().Sum(k => k.ForceScore);
            return (cities == 0 ? 0 : kingdom.GetCities().Length * 100 / cities)
                + (force == 0 ? 0 : kingdom.ForceScore * 100 / force);
        }

        #endregion
    }
}
