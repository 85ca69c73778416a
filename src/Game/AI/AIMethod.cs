/*
 * Runs the computer-controlled side at three scales: a kingdom's strategic turn, tactical moves on
 * the battle map, and the duel and fight mini-combats. Kingdom_Domination runs a kingdom's turn in
 * this order: sow discord, then Kingdom_AI_Adjustment, then city administration, then the
 * adjustment again, then one attempted attack. Kingdom_AI_Adjustment reassigns leaders, rebalances
 * generals, pools and redistributes troops, and moves resources. On the battle map,
 * Battle_InitAICommand seeds standing commands and Battle_CalculateAICommand refreshes them and
 * builds the turn queue through _Battle_StartAITurn. Battle_PerformAICommand is then called
 * repeatedly and returns one army's next action each time. Static fields carry the battle queue,
 * the action points seen when the queue was last built, and per-fight danger flags that
 * FIght_AIPrepare resets.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using GameFramework;
using Debug = UnityEngine.Debug;

namespace Game.AI {
    /// <summary>
    /// Apart from the static battle and fight fields below, every method works only on its
    /// arguments and on global game state, so one AI battle queue and one set of fight flags exist
    /// at a time.
    /// </summary>
    public static class AIMethod { 
        #region Kingdom Method Start
        /// <summary>
        /// Armies still to act this AI turn, in priority order. _Battle_StartAITurn rebuilds it and
        /// Battle_PerformAICommand consumes it. The field stays null until the first rebuild, so
        /// Battle_CalculateAICommand has to run before the first Battle_PerformAICommand call.
        /// </summary>
        private static Queue<BattleArmy> _AI_BattleArmyQueue;
        /// <summary>
        /// Corps action points recorded when the queue was last built. A rebuild that finds the
        /// same total means no army spent anything in the last pass, so the turn ends instead of
        /// looping. The value is reset to 0 when the turn ends, and CalculateMove compares against
        /// it to tell whether the corps has spent points since the build.
        /// </summary>
        private static int _Last_AI_ActionPoint = 0;
        /// <summary>
        /// Set once the AI fight army is judged weak while not overwhelmingly stronger. It stays
        /// set for the rest of the fight and only FIght_AIPrepare clears it.
        /// </summary>
        private static bool _AI_Fight_InDanger;
        /// <summary>
        /// Set the first time the AI leader unit is seen dying, and kept until FIght_AIPrepare.
        /// </summary>
        private static bool _AI_Fight_Leader_Dying;
        /// <summary>
        /// Fight turn on which _AI_Fight_Leader_Dying was first set. It holds 999 before that, so
        /// the elapsed-turn difference in FIght_AICommand stays negative.
        /// </summary>
        private static int _AI_Fight_EnterDyingTurn;

        /// <summary>
        /// 任用城市统治者
        /// </summary>
        internal static void Kingdom_AssignCityLeader(Kingdom kingdom) {
            #region Big Score Is The Leader
            // Front cities are the ones with any enemy force score, sorted with the strongest
            // threat first. This puts the first leader candidates from SkillLogic into the most
            // threatened city.
            Data.City[] frontCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderByDescending(c=>c.EnemyForceScore).ToArray();

            // Asks for one leader candidate per front city. The list can come back shorter, and
            // the loop below stops as soon as it is empty.
            List<General> leaders = SkillLogic.AI_ApplyLeaderForKingdom(kingdom, frontCities.Length);
            // City > 0
            Data.City[] backCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).OrderByDescending(c => c.DevelopmentScore).ToArray();
            // General
            List<Data.General> otherGenerals = kingdom.GetGenerals().Except(leaders).OrderByDescending(g => g.AdminScore).ToList();

            // Pairs front cities in threat order with candidates in list order. A city the king
            // already leads keeps the king. If the king is not a candidate, the head candidate is
            // moved in beside him. If the king is a candidate, he is struck from the list so he is
            // not sent anywhere else.
            for (int i = 0; i < frontCities.Length; i++) {
                if (leaders.Count == 0) break;

                Data.General currentLeader = frontCities[i].GetLeader();
                if (currentLeader != null && currentLeader.IsKing) {
                    if (!leaders.Contains(currentLeader))
                    {
                        // Assign king to front city
                        GeneralLogic.MoveToCity(leaders[0], frontCities[i]);
                        leaders.RemoveAt(0);
                    }
                    else {
                        leaders.Remove(currentLeader);
                    }
                } else {
                    // Any other front city gets the head candidate as its leader, replacing the
                    // current leader or filling an empty seat.
                    CityLogic.AssignLeader(frontCities[i], leaders[0], false);
                    leaders.RemoveAt(0);
                }
            }

            // Back cities, most developed first, take the generals with the best admin scores that
            // are not front candidates. A king-led back city keeps the king, and the king is
            // dropped from the pool.
            for (int i = 0; i < backCities.Length; i++) {
                if (otherGenerals.Count == 0) break;

                Data.General currentLeader = backCities[i].GetLeader();
                if (currentLeader != null && currentLeader.IsKing) {
                    if (otherGenerals.Contains(currentLeader)) {
                        otherGenerals.Remove(currentLeader);
                    }
                }
                else {
                    CityLogic.AssignLeader(backCities[i], otherGenerals[0], true);
                    otherGenerals.RemoveAt(0);

                }
            }
            #endregion
        }

        /// <summary>
        /// Gathers every city's reserve (Redif) and the troops of back-city leaders into one pool.
        /// It then fills front-city generals in threat order up to the per-general cap, and parks
        /// what is left as reserve in the most threatened city.
        /// </summary>
        internal static void Kingdom_AdjustArmy(Data.Kingdom kingdom) {
            Data.City[] backCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).ToArray();
            Data.City[] frontCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderByDescending(c => c.EnemyForceScore).ToArray();

            int remain = 0;
            foreach (Data.City city in kingdom.GetCities()) {
                // Reserves are drained from every city, front cities included, before anything is
                // handed out.
                remain += city.Redif;
                city.Redif = 0;
            }

            foreach (Data.City city in backCities) {
                // Only the leader of a back city gives up troops here. Other generals in back
                // cities keep their armies.
                remain += city.GetLeader().Army;
                city.GetLeader().Army = 0;
            }

            foreach (Data.City city in frontCities) {
                Data.General[] generals = city.GetGenerals();
                // The city's own troops are added to the pool before it is split, so troops can
                // shift between generals of the same city. Anything the city cannot use flows on
                // to the next front city.
                int total = generals.Sum(g => g.Army) + remain;
                foreach (Data.General general in generals) {
                    // Caps each general at 1000. For example, total 2500 over three generals gives
                    // 1000, 1000, 500, and generals after the pool runs out get 0.
                    int army = GameMath.Min(GameParams.GENERAL_MAX_ARMY, total);
                    general.Army = army;
                    total -= army;
                }
                // What this city could not absorb becomes the pool for the next, less threatened
                // front city.
                remain = total;
            }
            // The final surplus becomes the reserve of the first front city, which the descending
            // sort makes the most threatened one.
            if (frontCities.Length > 0) { 
                frontCities.First().Redif = remain;
            }
        }

        /// <summary>
        /// Pulls spare generals out of back cities and over-staffed front cities, then hands them
        /// to the front cities in proportion to each city's share of the enemy threat.
        /// </summary>
        internal static void Kingdom_BalanceCityGenerals(Data.Kingdom kingdom) {
            int totalEnemyForceScore = kingdom.EnemyForceScore;
            List<Data.General> frontGenerals = new List<Data.General>();

            Data.City[] firstCheckCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).ToArray();
            // The force of back-city leaders is held back: it is taken off the kingdom total, so
            // only the remainder is split among front cities.
            int mustTopGeneralForceScore = firstCheckCities.Sum(c => c.GetLeader().ForceScore);

            int possbileForceScore = kingdom.ForceScore - mustTopGeneralForceScore;
            Data.City[] frontCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderBy(c => c.EnemyForceScore).ToArray();

            foreach (Data.City city in firstCheckCities) {
                // Every non-leader general in a back city goes into the pool bound for the front.
                frontGenerals.AddRange(city.GetGenerals().Where(g => g.Id != city.LeaderId));
            }

            foreach (Data.City city in frontCities) {
                // A city's target force is its fraction of the kingdom's enemy score applied to
                // the available force. Example: available 1000, city enemy score 30, kingdom total
                // 100 gives a need of 300.
                double needForceScore = 1d * possbileForceScore * city.EnemyForceScore / totalEnemyForceScore;
                int cityForceScore = city.ForceScore;
                // Non-leader generals are sorted weakest first, so a city sheds surplus in the
                // smallest steps.
                List<Data.General> cityGenerals = city.GetGenerals().Where(g => g.Id != city.LeaderId).OrderBy(g => g.ForceScore).ToList();
                // && binds tighter than ||, so generals are removed while the city is above its
                // need, and also whenever ten or more non-leaders remain. The second condition
                // trims the list down to nine.
                while (cityGenerals.Count > 0 && cityForceScore > needForceScore || cityGenerals.Count >= 10)
                {
                    // cityForceScore is a local running estimate. The general is only added to the
                    // pool here; the actual move happens through MoveToCity further down.
                    cityForceScore -= cityGenerals[0].ForceScore;
                    frontGenerals.Add(cityGenerals[0]);
                    cityGenerals.RemoveAt(0);
                }
            }

            //list generals by forceScore in descending
            //高分数 武将在前
            frontGenerals = frontGenerals.OrderByDescending(g => g.ForceScore).ToList();

            // Second pass, weakest threat first: cities below their need take the strongest pooled
            // generals. Cities that already hold ten or more generals are skipped.
            foreach (Data.City city in frontCities) {
                if (city.GetGenerals().Count() >= 10) {
                    continue;
                }

                double needForceScore = 1d * possbileForceScore * city.EnemyForceScore / totalEnemyForceScore;
                while (city.ForceScore < needForceScore && frontGenerals.Count > 0)
                {
                    // don't assign too many generals to one city if the general is too strong.
                    if (city.ForceScore + frontGenerals[0].ForceScore / 4 > needForceScore)
                    {
                        // Stops filling when a quarter of the next general's score would overshoot
                        // the need. Example: need 300, city at 250, general 240 gives 250 + 60 >
                        // 300, so the general stays in the pool for later cities.
                        break;
                    }
                    GeneralLogic.MoveToCity(frontGenerals[0], city);
                    frontGenerals.RemoveAt(0);
                }
            }

            foreach (Data.General general in frontGenerals) {
                // Generals still in the pool go one at a time to the front city with the lowest
                // force score. The query runs again for each general, so the recipient can change
                // as cities fill up.
                Data.City city = (from c in frontCities orderby c.ForceScore select c).FirstOrDefault();
                // With no front cities FirstOrDefault returns null, and the pooled generals stay
                // where they are.
                if (city != null) {
                    GeneralLogic.MoveToCity(general, city);
                }
            }

        }

        /// <summary>
        /// Converts treasure to gold, strips spare gold and food from back cities and surplus from
        /// front cities, and splits the pool by general count. It then patches shortages with food
        /// trades, transfers and a difficulty-scaled grant.
        /// </summary>
        internal static void Kingdom_BalanceCityResource(Data.Kingdom kingdom) {
            Data.City[] allCities = kingdom.GetCities();
            Data.City[] backCities = allCities.Where(c => c.EnemyForceScore == 0).ToArray();
            Data.City[] frontCities = allCities.Where(c => c.EnemyForceScore > 0).ToArray();

            // Sell The Treasure - LOL 
            CityResource totalExtra = new CityResource();
            foreach (Data.City city in allCities) {
                if (city.Treasure > 0) {
                    // Sells at most one treasure per 100 gold of headroom under the city gold cap,
                    // and never more than the city holds. Example: headroom 750 allows 7 units.
                    int sellNumber = GameMath.Min((GameParams.CITY_MAX_RESOURCE - city.Gold) / 100, city.Treasure);
                    CityLogic.SellTreasure(city, sellNumber);
                }
            }

            // Collect Resource From Back City

            int backCityMinimum = GameMath.Rand(100, 200);

            // Back cities keep a random floor of 100 to 200 gold and give up all their food. Gold
            // taken is the smaller of the excess over the floor and half the gold. Example: gold
            // 1000 with floor 150 gives min(850, 500) = 500.
            foreach (Data.City city in backCities)
            {
                // Those Cities Should not come up to Zero
                CityResource extra = new CityResource()
                {
                    Gold = (city.Gold > backCityMinimum) ? GameMath.Min(city.Gold - backCityMinimum, city.Gold / 2) :0,
                    Food = city.Food
                };
                CityLogic.RemoveResource(city, extra);
                totalExtra += extra;
            }
            // Front cities keep up to 2000 gold and 2000 food and hand over all their treasure.
            foreach (Data.City city in frontCities)
            {
                // Those Cities Should not come up to Zero
                CityResource extra = new CityResource()
                {
                    Gold = (city.Gold > 2000) ? (city.Gold - 2000) : 0,
                    Food = (city.Food > 2000) ? (city.Food - 2000) : 0,
                    Treasure = city.Treasure
                };
                CityLogic.RemoveResource(city, extra);
                totalExtra += extra;
            }

            // The pool is shared among front cities in proportion to how many generals each holds.
            int totalGeneral = frontCities.Sum(c => c.GetGenerals().Length);
            foreach (Data.City city in frontCities)
            {
                int generalCount = city.GetGenerals().Length;
                // Integer shares round down. Example: pooled gold 1000 and a city holding 2 of 7
                // front generals gives 1000 * 2 / 7 = 285.
                city.Gold += totalExtra.Gold * generalCount / totalGeneral;
                city.Food += totalExtra.Food * generalCount / totalGeneral;
                int treasureShare = totalExtra.Treasure * generalCount / totalGeneral;
                city.Treasure += treasureShare;
                // Treasure shares are subtracted from the pool as they are handed out, so the
                // rounding remainder is still there for the main city below.
                totalExtra.Treasure -= treasureShare;
            }

            // The treasure remainder goes to the main city. When there are no front cities, that
            // is all of the collected treasure.
            kingdom.GetMainCity().Treasure += totalExtra.Treasure;

            // If Gold is less than 200
            foreach (Data.City city in frontCities)
            {

                // A front city under 200 gold draws a random amount from the front city with the
                // most gold, provided that city has over 200. The same check follows for food.
                if (city.Gold < 200)
                {
                    Data.City bestGoldCity = frontCities.OrderByDescending(c => c.Gold).FirstOrDefault();
                    if (bestGoldCity != null && bestGoldCity.Gold > 200)
                    {
                        int sendGold = GameMath.Rand(bestGoldCity.Gold - 200, bestGoldCity.Gold / 3);
                        bestGoldCity.Gold -= sendGold;
                        city.Gold += sendGold;
                    }
                }

                if (city.Food < 200)
                {
                    Data.City bestFoodCity = frontCities.OrderByDescending(c => c.Food).FirstOrDefault();
                    if (bestFoodCity != null && bestFoodCity.Food > 200)
                    {
                        int sendFood = GameMath.Rand(bestFoodCity.Food - 200, bestFoodCity.Food / 3);
                        bestFoodCity.Food -= sendFood;
                        city.Food += sendFood;
                    }
                }
                // Sells food for gold when gold is scarce and food plentiful: under 200 gold with
                // over 500 food, or under 500 gold with over 1000 food. The amount is a random 100
                // to 200.
                if (city.Gold < 200 && city.Food > 500 ||
                    city.Gold < 500 && city.Food > 1000)
                {
                    int sell = GameMath.Rand(100, 200);
                    CityLogic.SellFood(city, sell);
                }

                if (city.Food > 3000 && city.Gold < 2000)
                {
                    // The surplus over 3000 food, capped at 1000, bounds the sale. Example: food
                    // 3600 gives 600, so between 300 and 600 is sold.
                    int totalPrice = GameMath.Clamp(city.Food - 3000, 0, 1000);
                    int sell = GameMath.Rand(totalPrice / 2, totalPrice);
                    CityLogic.SellFood(city, sell);
                }

                if (city.Food < 400 && city.Gold > 100)
                {
                    // Spends at most 200 of the gold above a 100 reserve. Example: gold 250 gives
                    // 150, so the purchase is between 75 and 150.
                    int totalPrice = GameMath.Clamp(city.Gold - 100, 0, 200);
                    int buy = GameMath.Rand(totalPrice / 2, totalPrice);
                    CityLogic.BuyFood(city, buy);
                }

                if (city.Gold >= 500)
                {
                    // A city with at least 500 gold whose food is below one month's ration for its
                    // top generals' armies buys a random 200 to 400.
                    int food = CoreMethod.Battle_MonthlyArmyFood(city.TopGenerals.Sum(g => g.Army));
                    if (city.Food < food)
                    {
                        int buy = GameMath.Rand(200, 400);
                        CityLogic.BuyFood(city, buy);
                    }
                }
            }

            // Share Resource from Other City
            IEnumerable<Data.City> haltedGoldCities = from c in allCities where c.Gold < 400 select c;
            // The filter is lazy, so each city is tested when the loop reaches it. A donor that
            // drops under 400 after giving can therefore be topped up later in the same loop.
            foreach (Data.City city in haltedGoldCities)
            {
                // The richest city above 400 gold is the donor. When no city has that much, the
                // loop ends early.
                Data.City collector = allCities.Where(c => c.Gold > 400).OrderByDescending(c => c.Gold).FirstOrDefault();
                if (collector != null)
                {
                    int moveGold = GameMath.Rand(collector.Gold - 400, 200);
                    CityLogic.MoveResource(collector, city, new CityResource() { Gold = moveGold });
                }
                else
                {
                    break;
                }
            }

            // Food help goes only to front cities, but the donor can be any city with more than
            // 400 food.
            IEnumerable<Data.City> haltedFoodCities = from c in frontCities where c.Food < 400 select c;

            foreach (Data.City city in haltedFoodCities) {
                Data.City collector = allCities.Where(c => c.Food > 400).OrderByDescending(c => c.Food).FirstOrDefault();
                if (collector != null) {
                    int moveFood = GameMath.Rand(collector.Food - 400, 200);
                    CityLogic.MoveResource(collector, city, new CityResource() {Food = moveFood});
                }
                else
                {
                    break;
                }
            }

            // AUTO ADD RESOURCE
            int aiSupplyMin = 100 * GameDifficulty.RateSmallToBig;
            // Difficulty-scaled grant for front cities. Example: RateSmallToBig 3 gives a trigger
            // of 300 and a maximum of 200, so a city at or below 300 gold or food gains a random
            // 100 to 200. At rate 1 the grant range is 0.
            int aiSupplyMax = 100 * (GameDifficulty.RateSmallToBig - 1);
            foreach (Data.City city in frontCities.Where(c => c.Gold <= aiSupplyMin))
            {
                city.Gold += GameMath.Rand(aiSupplyMax / 2, aiSupplyMax);
            }
            foreach (Data.City city in frontCities.Where(c => c.Food <= aiSupplyMin))
            {
                city.Food += GameMath.Rand(aiSupplyMax / 2, aiSupplyMax);
            }

        }
        #endregion Kingdom Method End
        #region Battle  Method  Start
        /// <summary>
        /// ai战斗开始时调用 初始化ai命令 
        /// </summary>
        public static void Battle_InitAICommand()
        {
            // Sets the first commands of a battle. Only a defending AI is set up here; an
            // attacking AI gets its commands in Battle_CalculateAICommand.
            Battle battle = BattleLogic.Current;
            BattleCorps aiCorps = battle.AICorps;
            BattleCorps playerCorps = battle.PlayerCorps;
            // Defending leaders hold position, and every other army advances on the player's
            // leader.
            if (aiCorps.Side==BattleSide.Defence)
            {
                foreach (BattleArmy army in aiCorps.ActiveArmies)
                {

                    //指挥主武将放在最后
                    if (army.IsLeader)
                    {
                        army.AICommand = BattleAICommand.Defence;
                    }
                    else
                    {
                        army.AICommand = BattleAICommand.Forward;
                        army.TargetArmy = playerCorps.Leader;
                    }
                }
                //选择武将后退
                BattleArmy[] backCommander = aiCorps.ActiveArmies.Where(e => !e.IsLeader).Count() > 4 ?
                                    GameMath.RandomItems(aiCorps.ActiveArmies.Where(e=>!e.IsLeader).OrderBy(a => a.General.Data.MilitaryScore).Take(4), 2) :
                                    aiCorps.ActiveArmies.Where(e => !e.IsLeader).OrderBy(a => a.General.Data.MilitaryScore).Take(4).ToArray().Take(2).ToArray();
                
                
                // The back group is drawn from the four non-leaders with the lowest military
                // score. With more than four non-leaders, two of those four are picked at random;
                // otherwise the weakest two are used. Example: three non-leaders sends the two
                // weakest back.
                foreach (BattleArmy army in backCommander)
                {

                    // With no target, a defending Back army heads for the castle in
                    // GetArmyDestinatioin.
                    army.AICommand = BattleAICommand.Back;
                    army.TargetArmy = null;
                }
            }    
        }
    /// <summary>
    /// Refreshes the AI corps' standing commands at the start of its turn. It chooses at most one
    /// army to use a strategy, marks armies that should flee, and then builds the action queue.
    /// </summary>
    public static void Battle_CalculateAICommand() {
            Battle battle = BattleLogic.Current;
            BattleCorps aiCorps = battle.AICorps;

            BattleArmy[] armies = aiCorps.ActiveArmies;
            bool hasForwardArmy = false;

            if (aiCorps.Side == BattleSide.Defence) {
                
                // hasForwardArmy reads last turn's commands, before anything in this call changes
                // them.
                foreach (BattleArmy army in armies) {
                    if (army.AICommand == BattleAICommand.Forward)
                    {
                        hasForwardArmy = true;
                        break;
                    }
                }
                foreach (BattleArmy army in armies) {
                    //指挥主武将放在最后
                    if (army.IsLeader) {
                        army.AICommand = BattleAICommand.Defence;
                    }
                    
                    // When nobody was advancing, waiting and retreating armies are turned to
                    // Forward so the defence does not freeze in place.
                    if (!hasForwardArmy) {
                        if (army.AICommand == BattleAICommand.Back || army.AICommand == BattleAICommand.Wait) {
                            army.AICommand = BattleAICommand.Forward;
                        }
                    }
                    
                    if (army.AICommand == BattleAICommand.Forward || army.AICommand == BattleAICommand.Wait) {
                        BattleArmy[] enemies = BattleFieldLogic.GetDistanceEnemyAmies(army, GameParams.AI_BATTLE_DEFENCE_CHECK_RANGE);
                        // Enemies in check range are tried leader first (a 9999 bonus), then by
                        // priority plus force. An enemy is taken as the target while the AI force
                        // already aimed at it is below its force plus priority, which spreads
                        // armies over several enemies.
                        foreach (BattleArmy enemy in enemies.OrderByDescending(e => (e.IsLeader ? 9999 : 0) + e.Priority + e.General.Data.ForceScore)) {
                            // Example: an enemy with force 60 and priority 10 has two armies of 30
                            // and 25 aimed at it. Their sum of 55 is below 70, so this army joins.
                            // At a sum of 75 the army would try the next enemy.
                            if (armies.Where(a => a.TargetArmy == enemy).Sum(a => a.General.Data.ForceScore) < enemy.General.Data.ForceScore + enemy.Priority) {   
                                army.TargetArmy = enemy;
                                if (army.AICommand == BattleAICommand.Wait) {
                                    army.AICommand = BattleAICommand.Forward;
                                }
                                break;
                            }
                        }
                    }

                }

                // Enemies near the AI leader trigger a pullback. Because of the break, at most one
                // non-leader is switched to Back per call, and only while armies already on Back
                // total less force than those enemies.
                BattleArmy[] fleeArmies = BattleFieldLogic.GetDistanceEnemyAmies(aiCorps.Leader, GameParams.AI_BATTLE_DEFENCE_BACK_RANGE);
                if (fleeArmies.Length > 0) {
                    int forbidForceScore = fleeArmies.Sum(a => a.General.Data.ForceScore);
                    // The general with the lowest military score falls back
                    // until the falling back generals match the nearby enemy force score
                    foreach (BattleArmy army in armies.OrderBy(a => a.General.Data.MilitaryScore))
                    {
                        if (army.IsLeader)
                        {
                            continue;
                        }
                        if (armies.Where(a => a.AICommand == BattleAICommand.Back).Sum(a => a.General.Data.ForceScore) < forbidForceScore )
                        { 
                            army.AICommand = BattleAICommand.Back;
                            army.TargetArmy = null;
                            break;
                        }
                    }
                }
            }
            else {
                // An attacking AI resets every army to Forward with no target each turn, then
                // assigns targets again.
                foreach (BattleArmy army in armies) {
                    army.AICommand = BattleAICommand.Forward;
                    army.TargetArmy = null;
                }

                foreach (BattleArmy army in armies) {
                    if (army.IsLeader) {
                        continue;
                    }
                    // Armies within 10 of the castle get no target, so GetArmyDestinatioin points
                    // them at the castle.
                    if (Point.Distance(army.Location, battle.BattleField.CastleLocation) <= 10) {
                        continue;
                    }
                    BattleArmy[] enemies = BattleFieldLogic.GetDistanceEnemyAmies(army, GameParams.AI_BATTLE_ATTACK_CHECK_RANGE);
                    // Same spreading rule as the defence branch, but the threshold leaves out the
                    // enemy's priority and the leader bonus is 99999.
                    foreach (BattleArmy enemy in enemies.OrderByDescending(e => (e.IsLeader ? 99999 : 0) + e.Priority + e.General.Data.ForceScore)) {
                        if (armies.Where(a => a.TargetArmy == enemy).Sum(a => a.General.Data.ForceScore) < enemy.General.Data.ForceScore) {
                            army.TargetArmy = enemy;
                            break;
                        }
                    }
                }
                // When player armies come close to the AI leader, every non-leader is sent at the
                // one nearest the leader, overriding the targets set above.
                BattleArmy[] playerArmies = BattleFieldLogic.GetDistanceEnemyAmies(aiCorps.Leader, GameParams.AI_BATTLE_ATTACK_BACK_RANGE);
                if (playerArmies.Length > 0) {
                    foreach (BattleArmy army in armies)
                    {
                        if (!army.IsLeader)
                        {
                            army.AICommand = BattleAICommand.Forward;
                            army.TargetArmy = playerArmies.OrderBy(e => Point.Distance(aiCorps.Leader.Location, e.Location)).First();
                        }
                    }
                }
            }
            
            BattleArmy strategyArmy = null;
            int bestStrategyRate = 0;
            // allFar is true when no army is on Forward. It is passed as the force flag, which
            // drops the random minimum rate in JudgeStrategySuccessRate to zero.
            bool allFar = armies.Count(a => a.AICommand == BattleAICommand.Forward) == 0;
            // Stopped armies are not evaluated. JudgeStrategySuccessRate writes AIStrategy and
            // TargetArmy onto each army for which it finds an option, so armies that are not
            // chosen can still hold those values.
            foreach (BattleArmy army in armies.Where(a => !IsArmyStop(a))) {               
                int rate = JudgeStrategySuccessRate(army, allFar);
                if (rate > bestStrategyRate) {
                    strategyArmy = army;
                    bestStrategyRate = rate;
                }
            }
            // Only the army with the highest returned success rate is marked Strategy.
            if (strategyArmy != null) {
                strategyArmy.AICommand = BattleAICommand.Strategy;
                Debug.Log($"{strategyArmy.General.Data.Name}准备释放 {strategyArmy.AIStrategy.GetDescription()}");
            }
            
            
            foreach(BattleArmy army in armies) {
                CheckArmyFlee(army);
            }
            // Builds the queue. If the corps has no points left, or the same total as the last
            // build, this ends the turn instead.
            _Battle_StartAITurn();
        }

        /// <summary>
        /// An army carrying a debuff with its Stop flag set cannot act, cast or be chosen as the
        /// strategy army.
        /// </summary>
        private static bool IsArmyStop(BattleArmy army) {
            BattleDelayStrategy stopStrategy = army.GetDelayStrategy(BattleDelayStrategyType.Debuff);
            return stopStrategy != null && stopStrategy.Stop;
        }

        /// <summary>
        /// 判断将领是否能施放军略以及成功率 
        /// </summary>
        /// <param name="army"></param>
        /// <param name="force">是否必然判定</param>
        /// <returns></returns>
        private static int JudgeStrategySuccessRate(BattleArmy army, bool force = false) {
            // maxRate tracks the best weighted score and decides the pick. maxStrategyRate is the
            // raw success rate of that pick and is what the method returns; zero means nothing was
            // usable.
            int maxRate = 0;
            int maxStrategyRate = 0;

            // Ambush is never considered. Strategies are tried in descending enum order, and a
            // later option replaces the pick only with a strictly higher weight, so ties keep the
            // earlier strategy.
            IOrderedEnumerable<BattleStrategy> strategies = CoreMethod.Battle_GetStrategiesByGeneral(army.General).Where(s => s != BattleStrategy.Ambush).OrderByDescending(s => s);
            // Targets within cast range are ordered weakest force first, so on weight ties the
            // weaker target is kept.
            IOrderedEnumerable<BattleArmy> validEnemies = BattleFieldLogic.GetDistanceEnemyAmies(army, CoreMethod.Battle_GetStrategyCastRange(army)).OrderBy(a => a.General.Data.ForceScore);
            foreach (BattleStrategy strategy in strategies) {
                if (army.ActionPoint < CoreMethod.Battle_GetStrategyCost(army, strategy)) {                    
                    continue;
                }
                foreach (BattleArmy target in validEnemies) {
                    
                    if (!BattleStrategyLogic.CheckStrategyUsable(army, target, strategy)) {
                        continue;
                    }

                    // A target whose general IsAlone is skipped for every strategy.
                    if (target.General.IsAlone()) continue;   // 独行侠,无视计谋

                    // No Need To Burn Food in the enemy
                    if (strategy == BattleStrategy.FireArrow && !CoreMethod.Battle_ShortOfFood(target.Corps)) {
                        continue;
                    }

                    // Time Waste - Different Strategy
                    BattleDelayStrategy stopStrategy = target.GetDelayStrategy(BattleDelayStrategyType.Debuff);
                    // A target that is already stopped with turns left is not given False, Voodoo
                    // or Chain.
                    if (stopStrategy != null && stopStrategy.Stop && stopStrategy.Turn > 0) {
                        if (strategy == BattleStrategy.False || strategy == BattleStrategy.Voodoo || strategy == BattleStrategy.Chain) {
                            continue;
                        }
                    }

                    // The expected effect must be worth more than 10, with each stop turn counted
                    // as 10. Example: army 5, food 0, stamina 3 and no stop turns sums to 8, so
                    // the option is skipped.
                    if (BattleStrategyLogic.CalStrategyDamages(army, target, strategy).Sum(s => s.ArmyReduce + s.FoodReduce + s.StaminaReduce + s.StopTurn * 10) <= 10)
                    {
                        continue;
                    }

                    // Fire arrow also needs the target corps' food at or below
                    // AI_BATTLE_FIREARROW_MIN_FOOD, on top of the shortage check above.
                    if (strategy == BattleStrategy.FireArrow && target.Corps.Food> GameParams.AI_BATTLE_FIREARROW_MIN_FOOD)
                    {
                        continue;
                    }
                    // rate is the real success chance. strategyRate adds per-strategy random
                    // bonuses and skill weights and is used only for ranking.
                    int rate = CoreMethod.Battle_StrategySuccessRate(army, target, strategy); 
                    int strategyRate = rate;

                    if (strategy == BattleStrategy.Voodoo) {
                        strategyRate += GameMath.Rand(25, 30);
                    }
                    if (strategy == BattleStrategy.Flame) {
                        strategyRate += GameMath.Rand(20, 25);
                    }
                    if (strategy == BattleStrategy.Flood) {
                        strategyRate += GameMath.Rand(20, 25);
                    }
                    if (strategy == BattleStrategy.Chain) {
                        strategyRate += GameMath.Rand(15, 20);
                    }
                    if (strategy == BattleStrategy.False) {
                        strategyRate += GameMath.Rand(10, 20);
                    }
                    if (strategy == BattleStrategy.Befriend) {
                        strategyRate += GameMath.Rand(1, 5);
                    }
                    if (strategy == BattleStrategy.Hit) {
                        // Hit is weighted by force. Example: force 85 adds 10 (clamped from 15),
                        // and force 65 subtracts 5.
                        strategyRate += GameMath.Clamp(army.General.Force - 70, -10, 10);
                    }
                    SkillLogic.AI_ApplyBattleStrategyWeight(army, strategy, ref strategyRate);

                    // Unless forced, the real rate must beat a randomized floor from
                    // CalculateMinStrategyRate. That floor is computed again for each target.
                    int minStrategyRate = force ? 0 : CalculateMinStrategyRate(army, target, true);
                    Debug.LogFormat("{0} 准备对 {1} 释放 {2} 成功率{3} 比重{4}",
                        army.General.Data.Name, target.General.Data.Name, strategy, rate, strategyRate);
                    // Takes the option with the highest weight among those that pass the floor,
                    // writing the strategy and target straight onto the army.
                    if (rate > minStrategyRate && strategyRate > maxRate) {
                        army.AIStrategy = strategy;
                        army.TargetArmy = target;
                        maxRate = strategyRate;
                        maxStrategyRate = rate;
                    }
                }
            }
            return maxStrategyRate;
        }

        /// <summary>
        /// Decides whether an army switches to Flee. It is called at turn start and again whenever
        /// the army reaches the head of the queue.
        /// </summary>
        private static void CheckArmyFlee(BattleArmy army) {
            // A weak or dying general flees if the army can. Non-leaders flee, and so does a
            // leader whose corps has under 1000 active troops. A leader of a larger corps flees
            // only when the enemies within 6 outscore him in force.
            if ( army.General.IsWeak() || army.General.IsDying()) 
            {
                if (army.CanFlee) {
                    
                    // Do Not Show Off, You Gotta Run
                    if (!army.IsLeader || army.Corps.TotalActiveArmy < 1000)
                    {
                        army.AICommand = BattleAICommand.Flee;
                    }
                    else {
                        BattleArmy[] fleeArmies = BattleFieldLogic.GetDistanceEnemyAmies(army, 6);
                        int forbidForceScore = fleeArmies.Sum(a => a.General.Data.ForceScore);
                        if (forbidForceScore > army.General.Data.ForceScore) {
                            army.AICommand = BattleAICommand.Flee;
                        }
                    }
                
                }
            }
            // Above General difficulty a leader not already fleeing also runs when the corps is
            // below a random 200 to 400 troops and has less force left than the opponent.
            if (GameDifficulty.HigherThanGeneral && army.IsLeader && army.AICommand != BattleAICommand.Flee)
            {
                int myTotalArmies = army.Corps.TotalActiveArmy;
                bool isLessForce = army.Corps.LeftForce < army.Corps.OppenontCorps.LeftForce;
                if (myTotalArmies < 300 + GameMath.Rand(-100, 100) &&  isLessForce)
                {
                    army.AICommand = BattleAICommand.Flee;
                }
            }
        }

        /// <summary>
        /// 判断是否执行城寨攻防
        /// </summary>
        private static bool ThinkCastleFight( BattleArmy attaker, BattleArmy defender)
        {
            bool isSufficient = false;
            
            //军略固定消耗
            int costPoint = CoreMethod.Battle_GetStrategyCost(attaker, BattleStrategy.TurnKill);
            // canTurnKill is whether the attacker's strategy list contains TurnKill at all.
            bool canTurnKill = CoreMethod.Battle_GetStrategiesByGeneral(attaker.General).Contains(BattleStrategy.TurnKill);
            //判断是否成功
            int turnKillSuccessRate = CoreMethod.Battle_StrategySuccessRate(attaker, defender, BattleStrategy.TurnKill);

            int forceDeviation = attaker.General.Force - defender.General.Force;
            //可用行动点数
            short actonPoint = attaker.ActionPoint;
            // Against a defender that is not weak, TurnKill is preferred in three cases. The
            // attacker is far weaker in force; or it is no stronger and within the big gap with at
            // least 30 percent success; or the success rate meets the randomized floor.
            if (canTurnKill && !defender.General.IsWeak())
            {
                if (forceDeviation < -GameParams.AI_GENERAL_PROPERTY_BIG_GAP || forceDeviation <= 0 && forceDeviation >= -GameParams.AI_GENERAL_PROPERTY_BIG_GAP && turnKillSuccessRate >= 30 ||
                    turnKillSuccessRate >= CalculateMinStrategyRate(attaker, defender, false)) {
                    // Once TurnKill qualifies with a positive rate, the plain attack below is not
                    // considered. If action points fall short, the method returns false with
                    // nothing set.
                    if (turnKillSuccessRate > 0)
                    {
                        if (actonPoint >= costPoint)
                        {
                            attaker.AIStatus = BattleAIStatus.Cast;
                            attaker.AIStrategy = BattleStrategy.TurnKill;
                            attaker.TargetArmy = defender;
                            // Returns true only above 30 percent. A cast with weaker odds is still
                            // set up, but the caller then removes the army from the queue.
                            isSufficient = turnKillSuccessRate > 30;
                        }
                        //不能执行军略停止当次执行，退出
                        return isSufficient;
                    }
                }
                
            }
            //执行攻城
            if (actonPoint >= GameParams.BATTLE_ATTACK_COST)
            {
                // Plain assault on the castle occupant. When action points cannot cover an attack,
                // nothing is set and false is returned.
                attaker.AIStatus = BattleAIStatus.Attack;
                attaker.TargetArmy = defender;
                isSufficient = true;
            }

            return isSufficient;
        }
        
        /// <summary>
        /// 执行战斗指令
        /// </summary>
        public static BattleArmy Battle_PerformAICommand() {
            // Returns the army at the head of the queue with its next action in AIStatus and
            // TargetArmy or Destination, or null once the turn has ended.
            BattleCorps playerCorps = BattleLogic.Current.PlayerCorps;
            BattleCorps aiCorps = BattleLogic.Current.AICorps;

            // An army stays at the head and comes back on the next call until a branch dequeues
            // it, so it can act several times in one turn.
            if (_AI_BattleArmyQueue.Count > 0 && aiCorps.ActionPoint > 0) {
                BattleArmy army = _AI_BattleArmyQueue.Peek();

                // Stay is the default result when no later branch picks a different action.
                army.AIStatus = BattleAIStatus.Stay;
                BattleLogic.SelectBattleArmy(army);
                // Armies that are no longer active are dropped and returned with Stay.
                if (army.Status != BattleArmyStatus.Active) {
                    _AI_BattleArmyQueue.Dequeue();
                    return army;
                }
                Debug.LogFormat("Army = {0} Command = {1}", army.General.Data.Name, army.AICommand);
                // Flee is checked again each time the army comes up, not just at turn start.
                CheckArmyFlee(army);
                if (army.AICommand == BattleAICommand.Flee) {
                    army.AIStatus = BattleAIStatus.Flee;
                    _AI_BattleArmyQueue.Dequeue();
                    return army;
                }
                // A stopped army gives up its slot.
                if (IsArmyStop(army)) {
                    _AI_BattleArmyQueue.Dequeue();
                    return army;
                }
                //防守指令
                if (army.AICommand == BattleAICommand.Defence || army.AICommand == BattleAICommand.Strategy) {
                    // Holding or casting armies counter-attack an adjacent enemy in two cases. The
                    // enemy has TurnKill with at least 30 percent against them and they are far
                    // stronger in force. Or they are not far stronger, not weak, and the enemy is
                    // weak. The army stays queued.
                    BattleArmy[] enemies = BattleFieldLogic.GetAroundEnemyAmies(army);
                    foreach (BattleArmy enemy in enemies) {
                        if (enemy.CanAttack) {
                            if (CoreMethod.Battle_GetStrategiesByGeneral(enemy.General).Contains(BattleStrategy.TurnKill) &&
                                CoreMethod.Battle_StrategySuccessRate(enemy, army, BattleStrategy.TurnKill) >= 30 &&
                                army.General.Force - enemy.General.Force >= GameParams.AI_GENERAL_PROPERTY_BIG_GAP ||
                                army.General.Force - enemy.General.Force < GameParams.AI_GENERAL_PROPERTY_BIG_GAP && !army.General.IsWeak() && enemy.General.IsWeak()) {
                                army.AIStatus = BattleAIStatus.Attack;
                                army.TargetArmy = enemy;
                                return army;
                            }
                        }
                    }
                }
                //军略指令
                if (army.AICommand == BattleAICommand.Strategy
                    || !aiCorps.ActiveArmies.Any(a => a.AICommand == BattleAICommand.Strategy && a.ActionPoint >= CoreMethod.Battle_GetStrategyCost(a, BattleStrategy.Fire))) {
                    // Reached by the Strategy army, or by any army when no Strategy army has
                    // points enough for Fire, whose cost is used as the threshold.
                    int strategyRate = JudgeStrategySuccessRate(army);                    
                    if (strategyRate > 0) {
                        army.AIStatus = BattleAIStatus.Cast;
                        // The army leaves the queue after casting if it is not the Strategy army
                        // and the rate is under 50. Otherwise a GameMath.Rate roll of (100 - rate)
                        // * 50 / Intelligence out of 100 decides. Example: rate 60 and
                        // intelligence 80 gives 25.
                        if ((army.AICommand != BattleAICommand.Strategy && strategyRate < 50) || GameMath.Rate((100 - strategyRate) * 50 / army.General.Intelligence, 100)) {
                            _AI_BattleArmyQueue.Dequeue();
                        }
                        return army;
                    }
                    else {
                        // A Strategy army with nothing castable switches to Forward unless it
                        // stands on the castle.
                        if (army.AICommand == BattleAICommand.Strategy
                            && army.Terrain != TerrainType.Castle

                            )
                        {
                            army.AICommand = BattleAICommand.Forward;
                        }
                    }
                }

                // 前进指令
                if (army.AICommand == BattleAICommand.Forward || army.AICommand == BattleAICommand.Wait  || army.AICommand == BattleAICommand.Back ) {
                    // Forward, Wait and Back armies look at adjacent enemies before moving.
                    BattleArmy[] enemies = BattleFieldLogic.GetAroundEnemyAmies(army);
                    BattleArmy castleDefender = enemies.Where(a => a.Terrain == TerrainType.Castle).FirstOrDefault();
                    // 攻城
                    if (castleDefender != null) {
                        // An adjacent castle occupant comes before any other adjacent enemy. The
                        // army stays queued only if ThinkCastleFight returns true.
                        bool isExecute = ThinkCastleFight(army,castleDefender);
                        if (!isExecute) {
                            _AI_BattleArmyQueue.Dequeue();
                        }
                        return army;
                    }
                    if (enemies.Length > 0) {
                        // Among adjacent enemies the leader comes first (minus 9999), then higher
                        // priority, then lower force.
                        BattleArmy target = (from e in enemies
                                             orderby (e.IsLeader ? -9999 : 0) - e.Priority + e.General.Data.ForceScore ascending
                                             select e).First();
                        // JudgeAttackEnemyMethod can set Cast and return false. The attack is then
                        // skipped, and the movement step below may still overwrite the status.
                        if (JudgeAttackEnemyMethod(army, target) && army.ActionPoint >= GameParams.BATTLE_ATTACK_COST) {
                            //攻击
                            army.AIStatus = BattleAIStatus.Attack;
                            army.TargetArmy = target;
                            return army;
                        }
                    }
                   else {
                        // With no adjacent enemy, scans reachable spots for one next to attackable
                        // player armies. Spots that would leave less than an attack's cost are
                        // skipped, and so is every spot once the corps has 2 or fewer points.
                        PathSpot[] spots = BattleFieldLogic.FindPathForRange(army, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
                        BattleArmy[] playerArmies = playerCorps.ActiveArmies;
                        BattleArmy[] playerArmy = new BattleArmy[0];
                        Point castle = BattleLogic.Current.BattleField.CastleLocation;
                        int maxRange = CalculateAttackRange(army);
                        foreach (PathSpot spot in spots) {
                            if (army.ActionPoint - spot.Cost < GameParams.BATTLE_ATTACK_COST || army.Corps.ActionPoint <= 2) {

                                continue;
                            }
                            // An attacker that can reach an empty castle charges it at once.
                            if (army.Corps.Side == BattleSide.Attack && spot.SpotPoint == castle && BattleFieldLogic.GetArmyByPoint(castle) == null) {
                                army.AIStatus = BattleAIStatus.Charge;
                                army.Destination = spot;
                                return army;
                            }
                            BattleArmy[] potentialEnemies = (from e in playerArmies where Point.Distance(spot.SpotPoint, e.Location) == 1 && e.CanAttack select e).ToArray();
                            if (potentialEnemies.Length == 0) {
                                continue;
                            } 
                            // Spot score sums, over enemies next to the spot: 10000 for a leader,
                            // plus priority, plus four times scored intelligence, plus scored
                            // force. playerArmy holds the best group so far and starts empty with
                            // score 0.
                            int armyScore = potentialEnemies.Sum(a => (a.IsLeader ? 10000 : 0) + a.Priority + GameMath.ScoreProperty(a.General.Intelligence) * 4 + GameMath.ScoreProperty(a.General.Force));
                            int playerArmyScore = playerArmy.Sum(a => (a.IsLeader ? 10000 : 0) + a.Priority + GameMath.ScoreProperty(a.General.Intelligence) * 4 + GameMath.ScoreProperty(a.General.Force));
                            if (potentialEnemies.Length > 0 && armyScore > playerArmyScore && Point.Distance(spot.SpotPoint, army.Location) < maxRange) {
                                playerArmy = potentialEnemies;
                                army.Destination = spot;
                            }
                        }
                        // The best spot is used only if its preferred target passes
                        // JudgeAttackEnemyMethod. Otherwise the Destination set in the scan may
                        // remain and the army goes on to normal movement.
                        if (playerArmy.Length > 0) {
                            BattleArmy target = (from e in playerArmy orderby (e.IsLeader ? -9999 : 0) - e.Priority + e.General.Data.ForceScore ascending select e).First();
                            if (JudgeAttackEnemyMethod(army,target)) {
                                army.AIStatus = BattleAIStatus.Charge;
                                army.TargetArmy = target;
                                return army;
                            }
                        }
                    }
                }
                // 移动指令
                if (army.AICommand == BattleAICommand.Forward || army.AICommand == BattleAICommand.Back) {
                    Point destination;
                    
                    // Only Forward and Back armies move. Wait and Defence armies end their slot
                    // after the checks above.
                    if (GetArmyDestinatioin(army, out destination)) {
                        army.AIStatus = CalculateMove(army, destination);
                        Debug.LogFormat("Army = {0} Locatioin {1} Destination {2} Status {3}",
                            army.General.Data.Name, army.Location, destination, army.AIStatus);
                        // A Charge whose first step is affordable returns without dequeuing, so
                        // the army comes up again. A March sets the step and ends the slot.
                        if (army.AIStatus == BattleAIStatus.March || army.AIStatus == BattleAIStatus.Charge) {
                            PathSpot spot = FindPathForTarget(army, destination);
                            if (spot != null && spot.Cost <= army.ActionPoint) {
                                army.Destination = spot;
                                if (army.AIStatus == BattleAIStatus.Charge)
                                {
                                    return army;
                                }
                            }
                        }
                    }
                }
                // Every path that does not return early ends the army's slot here.
                _AI_BattleArmyQueue.Dequeue();
                return army;
            }else if (_Battle_StartAITurn()) {
                return Battle_PerformAICommand();
            }
            return null;
        }
        /// <summary>
        /// 开始AI回合，生成行动队列
        /// </summary>
        static bool _Battle_StartAITurn() {
            BattleCorps aiCorps = BattleLogic.Current.AICorps;
            // Points unchanged since the last build means no army could spend anything in the last
            // pass. Ending the turn here stops an endless rebuild loop.
            if (aiCorps.ActionPoint <= 0 || aiCorps.ActionPoint == _Last_AI_ActionPoint)
            {
                _Last_AI_ActionPoint = 0;
                BattleLogic.EndTurn();
                return false;
            }
            // Queue order puts higher AICommand enum values first, weighted by 10000, then higher
            // military score. An attacking corps' leader scores 0 and sinks to the bottom.
            BattleArmy[] queueArmies = aiCorps.ActiveArmies.OrderByDescending(
                a => (a.IsLeader && aiCorps.Side == BattleSide.Attack) ? 0 : (byte)a.AICommand * 10000 + a.General.Data.MilitaryScore).ToArray();
            _AI_BattleArmyQueue = new Queue<BattleArmy>(queueArmies);
            // Saved for the stall check above and for the spent-points test in CalculateMove.
            _Last_AI_ActionPoint = aiCorps.ActionPoint;
            return true;
        }
        #endregion
        #region Battle Help Method
        /// <summary>
        /// 最低战斗条件
        /// </summary>
        private static int CalculateMinStrategyRate(BattleArmy caster, BattleArmy receiver, bool considerForceGap)
        {
            // Random discount scaled by intelligence. Example: intelligence 90 gives Rand(0, 90) /
            // 10, which is 0 to 9.
            int rate = GameMath.Rand(0, caster.General.Intelligence) / 10;
            // The base floor is AI_BATTLE_STRATEGY_SUCCESS_RATE_HIGH for IsMilitary generals and
            // the LOW value otherwise.
            int minRate = caster.General.Data.IsMilitary ? GameParams.AI_BATTLE_STRATEGY_SUCCESS_RATE_HIGH : GameParams.AI_BATTLE_STRATEGY_SUCCESS_RATE_LOW;

            // A receiver stronger in force lowers the floor. A huge gap sets it to 10. A big gap,
            // with the caster no more than 400 troops ahead, sets 20. A smaller positive gap
            // subtracts the gap itself.
            if (receiver != null && considerForceGap)
            {
                int forceGap = receiver.General.Force - caster.General.Force;
                if (forceGap >= GameParams.AI_GENERAL_PROPERTY_HUGE_GAP)
                {
                    minRate = 10;
                }
                else if (forceGap >= GameParams.AI_GENERAL_PROPERTY_BIG_GAP && caster.General.Army <= receiver.General.Army + 400)
                {
                    minRate = 20;
                }
                else if (forceGap > 0 && forceGap < GameParams.AI_GENERAL_PROPERTY_BIG_GAP)
                {
                    minRate -= forceGap;
                }
            }

            // Clamped so the result is never negative. Example: base 40, gap 5 and discount 6 give
            // 29.
            return GameMath.Clamp(minRate - rate, 0, 99999);
        }
        /// <summary>
        /// 攻击范围设定
        /// </summary>
        static int CalculateAttackRange(BattleArmy army) {
            int offset = 1;
            // The default ceiling grows by 3 for each difficulty step above 1. Intelligence of 90
            // or more replaces it with the strategy cast range.
            int maxRange = (GameDifficulty.RateSmallToBig - 1) * 3 + GameParams.AI_BATTLE_MAX_ATTACK_RANGE;
            if (army.General.Intelligence >= 90) {
                offset = 3;
                maxRange = CoreMethod.Battle_GetStrategyCastRange(army);
            }
            else if (army.General.Intelligence >= 80) {
                offset = 2;
            }
            int minRange = GameParams.AI_BATTLE_MIN_ATTACK_RANGE;
            if (army.AICommand == BattleAICommand.Back) {
                minRange += 3;
            }
            // Range is force / 10 plus GameMath.Rand(-1, offset), clamped between the bounds.
            // Example: force 75 with intelligence 85 gives 7 plus Rand(-1, 2). A Back army's floor
            // is raised by 3.
            return GameMath.Clamp(army.General.Force / 10 + GameMath.Rand(-1, offset), minRange, maxRange);
        }
        static BattleAIStatus CalculateMove(BattleArmy army, Point target) {
            BattleArmy[] armies = army.Corps.ActiveArmies;
            BattleAIStatus result = BattleAIStatus.March;
            int distance = Point.Distance(army.Location, target);
            // gap is how far this army trails the army closest to the target.
            int minDistance = armies.Min(a => Point.Distance(a.Location, target));
            int maxDistance = armies.Max(a => Point.Distance(a.Location, target));
            int gap = distance - minDistance;
            GeneralWrapper general = army.General;
            int group = armies.Length;
            int normalPowers = armies.Count(a => !a.IsLeader && a.General.Data.IsMilitary);
            // The leader stays while any ally is farther from the target. When the leader is
            // itself the farthest, it still stays unless it trails the nearest ally by more than 2
            // or 3. A lone leader marches.
            if (army.IsLeader) {
                if (group > 1 && distance < maxDistance) {
                    result = BattleAIStatus.Stay;
                }
                else {
                    result = group > 1 && gap <= GameMath.Rand(2, 3) ? BattleAIStatus.Stay : BattleAIStatus.March;
                }
            }
            // 非强战斗部队，且集团人数较少，自己最近，且会退回
            else if (!general.Data.IsMilitary && normalPowers > 0 && gap <= GameMath.Rand(1, 2)
                && army.Corps.ActionPoint < _Last_AI_ActionPoint)
            {
                // A non-military general with military escorts stays when it is near the front of
                // the group and the corps has already spent points since the queue was built.
                result = BattleAIStatus.Stay;

            }
            else if(distance<9){
                result = BattleAIStatus.March;
            }
            else {
                // Farther out, GameMath.Rate(possibility, 20000) decides a charge, where
                // possibility is Rand(f * f / 2, f * f) and f is the higher of intelligence and
                // force. Example: f 100 gives 5000 to 10000.
                int force = GameMath.Max(general.Intelligence, general.Force);

                int possibility = GameMath.Rand(force * force / 2, force * force);

                if (GameMath.Rate(possibility, 20000)) {
                    result = BattleAIStatus.Charge;
                }
            }
            return result;
        }
        /// <summary>
        /// 获取目标地点
        /// </summary>
        static bool GetArmyDestinatioin(BattleArmy army, out Point destination) {
            Point checkLocation = army.Location;
            Point target;
            Point castle = army.Corps.Battle.BattleField.CastleLocation;
            bool isAttacker = army.Corps.Side == BattleSide.Attack;
            // Attackers head for the castle unless they have a target nearer than the castle and
            // the castle is occupied. Defenders head for their target or, without one, the enemy
            // leader.
            if (isAttacker)
                target = army.TargetArmy == null
                        || Point.Distance(army.TargetArmy.Location, army.Location) > Point.Distance(castle, army.Location)
                        || BattleFieldLogic.GetArmyByPoint(castle) == null
                        ? castle : army.TargetArmy.Location;
            else
                target = army.TargetArmy == null
                    ? army.Corps.OppenontCorps.Leader.Location
                    : army.TargetArmy.Location;

            // A Back attacker returns to its own leader, and a Back defender to the castle.
            // checkLocation becomes the nearest enemy, or the target when there is none.
            if (army.AICommand == BattleAICommand.Back) {
                target = army.Corps.Side == BattleSide.Attack
                    ? army.Corps.Leader.Location
                    : army.Corps.Battle.BattleField.CastleLocation;
                BattleArmy nearestEnemy = BattleFieldLogic.GetNearestEnemyArmy(army);
                checkLocation = nearestEnemy != null ? nearestEnemy.Location : target;
            }

            // Already on the target cell: false with a null destination.
            if (army.Location == target) {
                destination = null;
                return false;
            }
            
            // An empty target cell is itself the destination.
            if (BattleFieldLogic.GetArmyByPoint(target) == null) {
                destination = target;
                return true;
            }
            else {                            
                // For an occupied target, takes empty cells around it that are closer to
                // checkLocation than the army's own cell, nearest first.
                IOrderedEnumerable<Point> points = from p in BattleFieldLogic.GetAroundPoints(target)
                                                   where BattleFieldLogic.GetArmyByPoint(p) == null &&
                                                   Point.Distance(p, checkLocation) < Point.Distance(army.Location, checkLocation)
                                                   orderby Point.Distance(p, checkLocation) ascending
                                                   select p;
                bool result = true;
                if(points.Count() > 0) {
                    destination = points.First();
                }
                // 没有比较近的了就是自己了
                else if (Point.Distance(army.Location, target) == 1) {
                    // Already adjacent with no better free cell: the army stays put.
                    destination = null;
                    result = false;
                }
                else {
                    // Otherwise the occupied cell itself is returned, and FindPathForTarget takes
                    // the army toward it.
                    destination = target;
                }
                return result;
                
            }
        }
        /// <summary>
        /// 对指定点搜寻路线
        /// </summary>
        private static PathSpot FindPathForTarget(BattleArmy battleArmy, Point target) {
            PathSpot result = null;
            PathSpot[] firstLayers = BattleFieldLogic.FindPathForRange(battleArmy, false, BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
            BattleField field = battleArmy.Corps.Battle.BattleField;
            // Noise shrinks with intelligence. Example: intelligence 40 gives plus or minus 6, and
            // 100 or more gives 0.
            int disorderRate = GameMath.Clamp(10 - battleArmy.General.Intelligence / 10, 0, 99999);
            // Picks the reachable spot nearer the target with the lowest score: distance times 6,
            // plus path cost, noise and terrain danger. It then follows parent links to the spot
            // whose parent is the root, which is the first step out of the army's cell.
            for (PathSpot iter = firstLayers.Where(p => Point.Distance(p.SpotPoint, target) < Point.Distance(battleArmy.Location,target)).OrderBy(
                p => Point.Distance(p.SpotPoint, target) * 6 + p.Cost + GameMath.Rand(-disorderRate, disorderRate) + GetTerrainDangerValue(field.GetTerrainByPoint(p.SpotPoint))).FirstOrDefault();
                 iter != null && iter.ParentPathSpot != null; iter = iter.ParentPathSpot) {
                result = iter;
            }
            Debug.LogFormat("{0} 寻找到路径 {1} 当前位置 {2}", battleArmy.General.Data.Name,
                result == null ? "无" : result.SpotPoint.ToString(), battleArmy.Location);
            // Null when no reachable spot is nearer the target than the army already is.
            return result;
        }
        /// <summary>
        /// 就算出来一个危险值
        /// </summary>
        private static int GetTerrainDangerValue(TerrainType terrain) {
            // Added to the route score, so river 3, forest 2 and mountain 1 push the path away
            // from those cells when scores are close. Other terrain adds 0.
            int value = 0;
            switch (terrain) {
                case TerrainType.Forest:
                    value = 2;
                    break;
                case TerrainType.Mounain:
                    value = 1;
                    break;
                case TerrainType.River:
                    value = 3;
                    break;
                default:
                    break;
            }
            return value;
        }
        /// <summary>
        /// 攻击敌军方式估量
        /// </summary>
        private static bool JudgeAttackEnemyMethod(BattleArmy army,BattleArmy target)
        {
            // true means attack normally. Against a target with a huge force gap, or a big gap
            // plus a higher ForceScore, a forced strategy check runs instead; if any option exists
            // the status becomes Cast and false is returned. Otherwise a stopped army also returns
            // false.
            bool canAttack = true;
            int forceDiff = target.General.Force - army.General.Force;
            //攻击时候优先采用计略
            if (forceDiff >= GameParams.AI_GENERAL_PROPERTY_HUGE_GAP ||
                (target.General.Data.ForceScore > army.General.Data.ForceScore && forceDiff >= GameParams.AI_GENERAL_PROPERTY_BIG_GAP)) {                
                int strategyRate = JudgeStrategySuccessRate(army, true);
                if (strategyRate > 0) {
                    army.AIStatus = BattleAIStatus.Cast;
                    canAttack = false;
                }
            }
            else if (IsArmyStop(army)) {
                canAttack = false;
            }
            return canAttack;

        }

        internal static bool City_RecruitArmyCity(Data.City city) {
            bool result = false;
            int needArmy = CoreMethod.City_NeedArmy(city);
            if (needArmy > 0) {
                // Keeps 200 gold back unless the city is weaker than its enemy force, in which
                // case all its gold is available.
                int remainGold = city.ForceScore < city.EnemyForceScore ? city.Gold : city.Gold - 200;
                // Asks for 100 more than the gold affords, capped at what the city needs.
                int addArmy = System.Math.Min(CoreMethod.City_CanRecruitArmy(city, remainGold) + 100, needArmy);
                // true when RecruitArmy reports a positive number of troops.
                result = CityLogic.RecruitArmy(city, addArmy) > 0;
            }
            return result;
        }

        internal static void City_RecruitArmyKingdom(Data.Kingdom kingdom) {
            int counter = 0;
            // Recruitment targets front cities only.
            Data.City[] needArmyCities =
                kingdom.GetCities().Where(c => c.EnemyForceScore > 0).ToArray();
            
            foreach (Data.City city in needArmyCities) {
                if (City_RecruitArmyCity(city)) {
                    counter++;
                }
            }
        }
        #endregion Battle Method End
        #region New 1.2.20
        internal static Data.GameEvent[] City_Search(Data.Kingdom kingdom) {
            List<Data.GameEvent> events = new List<Data.GameEvent>();
            foreach (Data.City city in kingdom.GetCities()) {
                // The searcher is the general with the highest morality plus intelligence; it is
                // null for a city with no generals.
                Data.General leader = city.GetGenerals().OrderByDescending(g => g.Morality + g.Intelligence).FirstOrDefault();
                // Searches RateSmallToBig times per city.
                for (int i = 0; i < GameDifficulty.RateSmallToBig; ++i) {
                    Resource resource = CoreMethod.City_Search(city, leader);
                    // A found general is recruited with a 0 argument. An event is raised only when
                    // the general joined and IsSuper; found city resources are simply added.
                    if (resource is GeneralResource) {
                        GeneralResource generalResource = resource as GeneralResource;
                        bool result = CityLogic.RecruitGeneral(city, generalResource.General, 0);
                        if (result && generalResource.General.IsSuper) {
                            events.Add(new Data.GameEvent(GameEventType.Employment, "武将出仕") {
                                RelatedCities = new Data.City[] { city },
                                Description = $"{UIHelper.Success(generalResource.General.Name)}感念{UIHelper.Warning(kingdom.GetKing().Name)}三顾之恩，已经加入{UIHelper.Warning(kingdom.Name)}！"
                            });
                        }
                    }
                    else if (resource is CityResource) {
                        CityLogic.AddResource(city, resource as CityResource);
                    }
                }
            }
            return events.ToArray();
        }

        internal static void City_Prevention(Data.Kingdom kingdom, Data.GamePlay play) {
            // Least threatened cities first, for all three passes below.
            Data.City[] cities = (from c in kingdom.GetCities() orderby c.EnemyForceScore ascending select c).ToArray();
            int counter = 0;
            foreach (Data.City city in cities) {
                Data.General leader = city.GetLeader();
                // Cities with rule under 50 under a leader with morality below 80 give 100 gold to
                // the people if they hold at least 300 gold, otherwise 100 food if they hold at
                // least 500.
                if (city.Rule < 50 && leader.Morality < 80) {
                    CityResource resource = new CityResource();
                    if (city.Gold >= 300) { resource.Gold = 100; }
                    else if (city.Food >= 500) { resource.Food = 100; }
                    if (!resource.IsNothing()) {
                        CityLogic.GivePeople(city, resource);
                        counter++;
                    }
                }
            }
            int strategyCounter = 0;
            foreach (Data.City city in cities) {
                Data.General leader = (from g in city.GetGenerals() orderby g.Morality descending select g).FirstOrDefault();
                // The fee is based on the most moral general. Anti-disaster is raised below 50
                // when gold covers fee plus 100, or below 90 on a 25 percent kingdom roll with fee
                // plus 200.
                int value = CoreMethod.City_DevelopmentFee(leader);
                if ((city.AntiDisaster < 50 && city.Gold >= value + 100) ||
                    (city.AntiDisaster < 90 && CoreMethod.AI_Kingdom_Posible(city.GetKingdom(), 0.25f) && city.Gold >= value + 200))
                {
                    if (CityLogic.DevelopAntiDisaster(city, leader, value) > 0) {
                        strategyCounter++;
                    }
                }
            }
            
            int developCounter = 0;
            
            foreach (Data.City city in cities) {
                //取出忠诚度小于90的将领
                Data.General[] generals = (from g in city.GetGenerals() where g.Loyal < GameParams.GENERAL_CANREWARD_LOYAL orderby g.Score descending select g).ToArray();
                // Generals are rewarded in descending Score order, so stronger officers are paid
                // before gold runs low.
                foreach (Data.General general in generals) {
                    // Add More Money for good officer
                    CityResource resource = new CityResource();
                    // Super generals get the city's gold above 500, clamped into the reward range,
                    // when the city has 500, or just 200 if their loyalty is very low. Other
                    // generals get the low reward only when the city has 500.
                    if (general.IsSuper){
                        if (city.Gold >= 200 && general.Loyal < GameParams.GENERAL_VERYDANGER_LOYAL || city.Gold >= 500) {
                            resource.Gold = GameMath.Clamp(city.Gold - 500, GameParams.AI_CITY_GENERAL_REWARD_LOW, GameParams.AI_CITY_GENERAL_REWARD_HIGH);
                        }
                    }else{
                        if (city.Gold >= 500) {
                        resource.Gold = GameParams.AI_CITY_GENERAL_REWARD_LOW;
                        }
                    }
                    if (!resource.IsNothing() && CoreMethod.AI_Kingdom_Posible(kingdom, GameDifficulty.RateSmallToBig)) {
                        int result = CityLogic.RewardGeneral(city, general, resource);
                        
                       
                        if (general.Loyal < GameParams.GENERAL_CANREWARD_LOYAL && GameDifficulty.HigherThanPawn)
                        {
                             
                            // Above Pawn difficulty, a general still under the reward threshold
                            // also gains loyalty equal to RewardGeneral's result clamped to 1 to
                            // 10.
                            general.Loyal += GameMath.Clamp(result, 1, 10);
                        }
                        developCounter++;
                    }
                }
            }
            
        }

        internal static void City_DevelopCity(Data.Kingdom kingdom, Data.GamePlay play) {
            int limit = GameParams.CITY_MAX_DEVELOPMENT;
            // Months 4 to 10 favour farms and the rest favour commerce. Once one of them is
            // finished everywhere, the other runs in any month.
            bool farming = play.Month >= 4 && play.Month <= 10;
            bool commerce = !farming;

            // Both done flags are computed once and do not change during the loop.
            bool farmDone = kingdom.GetCities().Where(c => c.Farm < limit).Count() == 0;
            bool commerceDone = kingdom.GetCities().Where(c => c.Commerce < limit).Count() == 0;

            // The outer loop ends when commands run out or a whole pass spends none.
            while (play.CommandCount > 0) {
                int prevCount = play.CommandCount;
                
                // First develop farm or commerce
                if (farming || commerceDone) {
                    if (!farmDone) {
                        // Cities are worked in bands of AI_CITY_DEVELOPMENT_LEVEL: farm in (0, L],
                        // then (L, 2L], and so on, least threatened first within a band. The least
                        // developed farms therefore go first, and a farm of exactly 0 falls in no
                        // band.
                        int level = GameParams.AI_CITY_DEVELOPMENT_LEVEL;

                        while (level < limit) {
                            int tmpPrevCount = play.CommandCount;
                            Data.City city = (from c in kingdom.GetCities() where c.Farm <= level && c.Farm > level - GameParams.AI_CITY_DEVELOPMENT_LEVEL orderby c.EnemyForceScore ascending select c).FirstOrDefault();
                            
                            if (city == null) {
                                level += GameParams.AI_CITY_DEVELOPMENT_LEVEL;
                                continue;
                            }

                            Data.General leader = (from g in city.GetGenerals() orderby g.Morality descending select g).FirstOrDefault();
                            if (play.CommandCount > 0) {
                                // kingdom.AiIndex cycles 0, 1, 2 and persists across calls. Index
                                // 2, or a population below the danger level, spends a command on
                                // population, and indices 0 and 1 go to farms. That gives about
                                // two farm actions per population action.
                                if (kingdom.AiIndex == 2 || city.Population < GameParams.CITY_DANGER_POPULATION) {
                                    int value = CoreMethod.City_DevelopmentFee(leader);
                                    if (CityLogic.AddPopulation(city, leader, value) > 0) {
                                        play.CommandCount--;
                                    }
                                    kingdom.AiIndex = (kingdom.AiIndex + 1) % 3;
                                }
                            }
                            // Develops farms until the index wraps round to 2 or commands run out.
                            // A failed attempt still advances the index.
                            while (play.CommandCount > 0 && kingdom.AiIndex < 2) {
                                int value = CoreMethod.City_DevelopmentFee(leader);
                                if (CityLogic.DevelopFarm(city, leader, value) > 0) {
                                    play.CommandCount--;
                                }
                                kingdom.AiIndex = (kingdom.AiIndex + 1) % 3;
                            }

                            // Ends the band scan once this city spent nothing or commands are
                            // gone. The outer loop can come back to it.
                            if (play.CommandCount == tmpPrevCount || play.CommandCount <= 0) {
                                break;
                            }
                        }

                    }
                } 
                if (commerce || farmDone) {
                    if (!commerceDone) {
                        int level = GameParams.AI_CITY_DEVELOPMENT_LEVEL;

                        while (level < limit) {
                            int tmpPrevCount = play.CommandCount;
                            // Commerce mirrors the farm branch and shares the same AiIndex cycle.
                            Data.City city = (from c in kingdom.GetCities() where c.Commerce <= level && c.Commerce > level - GameParams.AI_CITY_DEVELOPMENT_LEVEL orderby c.EnemyForceScore ascending select c).FirstOrDefault();
                            if (city == null) {
                                level += GameParams.AI_CITY_DEVELOPMENT_LEVEL;
                                continue;
                            }
                            Data.General leader = (from g in city.GetGenerals() orderby g.Morality descending select g).FirstOrDefault();

                            if (play.CommandCount > 0) {
                                if (kingdom.AiIndex == 2 || city.Population < GameParams.CITY_DANGER_POPULATION) {
                                    int value = CoreMethod.City_DevelopmentFee(leader);
                                    if (CityLogic.AddPopulation(city, leader, value) > 0) {
                                        play.CommandCount--;
                                    }
                                    kingdom.AiIndex = (kingdom.AiIndex + 1) % 3;
                                }
                            }

                            while (play.CommandCount > 0 && kingdom.AiIndex < 2) {
                                int value = CoreMethod.City_DevelopmentFee(leader);
                                if (CityLogic.DevelopCommerce(city, leader, value) > 0) {
                                    play.CommandCount--;
                                }
                                kingdom.AiIndex = (kingdom.AiIndex + 1) % 3;
                            }

                            if (play.CommandCount == tmpPrevCount || play.CommandCount <= 0) {
                                break;
                            }
                        }
                    }
                }
                
                 
                // Add people
                // 当遍历了以往所有的都没有才进入这个判断
                if (farmDone && commerceDone && play.CommandCount > 0) {
                    // Once farms and commerce are maxed everywhere, leftover commands go to
                    // population in the least threatened city.
                    Data.City city = (from c in kingdom.GetCities() orderby c.EnemyForceScore ascending select c).FirstOrDefault();
                    Data.General leader = (from g in city.GetGenerals() orderby g.Morality descending select g).FirstOrDefault();
                    
                    if (city != null) {
                        int value = CoreMethod.City_DevelopmentFee(leader);
                        if (CityLogic.AddPopulation(city, leader, value) > 0) {
                            play.CommandCount--;
                        }

                    }
                }
                // A pass that spends no command stops the loop, so unaffordable fees cannot make
                // it spin.
                if (prevCount == play.CommandCount ) {
                    break;
                }
            }
        }

        internal static void City_CureGeneralsKingdom(Data.Kingdom kingdom) {
            foreach (Data.City city in kingdom.GetCities()) {
                City_CureGeneralsCity(city);
            }
        }

        internal static void City_CureGeneralsCity(Data.City city) {
            // Cures at most one general per city per call: the injured one with the highest
            // ForceScore.
            Data.General target = (from g in city.GetGenerals() where g.CurrentStamina < g.Stamina orderby g.ForceScore descending select g).FirstOrDefault();
            if (target != null) {
                GeneralLogic.Cure(target, false);
            }
        }

        internal static void City_StudyGenerals(Data.Kingdom kingdom) {
            // Both study steps hang on a single kingdom roll scaled by difficulty.
            if (CoreMethod.AI_Kingdom_Posible(kingdom, 0.15f * GameDifficulty.RateSmallToBig)) {
                Data.General first = (from g in kingdom.GetGenerals() where g.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE orderby g.MilitaryScore descending select g).FirstOrDefault();
                if (first != null) {
                    GeneralLogic.Study(first, false);
                }

                Data.General second = (from g in kingdom.GetGenerals() where g.Intelligence >= GameParams.GENERAL_CANSTUDY_INTELLIGENCE && g.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE + 10 orderby g.MilitaryScore descending select g).FirstOrDefault();
                if (second != null) {
                    // The top general within 10 above the threshold gains Rand(1, T + 11 -
                    // intelligence). Example: three above the threshold gives Rand(1, 8).
                    second.Intelligence += GameMath.Rand(1, GameParams.GENERAL_CANSTUDY_INTELLIGENCE + 11 - second.Intelligence);
                }
            }
        }

        internal static void City_BuyEquipments(Data.Kingdom kingdom) {
            // Goes through generals in military-score order. The first purchase ends the method,
            // so at most one item is bought per call.
            IOrderedEnumerable<Data.General> generals = kingdom.GetGenerals().OrderByDescending(g => g.MilitaryScore);

            foreach (Data.General general in generals) {
                // Each general needs its own kingdom roll and 3000 gold in its city.
                if (!CoreMethod.AI_Kingdom_Posible(kingdom, 0.15f * GameDifficulty.RateSmallToBig) || general.GetCity().Gold < 3000) {
                    continue;
                }

                Data.Equipment currentWeapon = general.GetWeapon();
                // The weapon type is the first adapted type when the general has one, otherwise
                // the current weapon's type.
                Data.EquipmentType weaponType =
                    general.EquipmentAdaptions.Length > 0 ? general.EquipmentAdaptions[0] : currentWeapon.Type;
                // The shop candidate is the non-special item with the highest Id. Last throws
                // InvalidOperationException if none exists.
                Data.Equipment cityWeapon = (from e in GameData.GetEquipmentsByType(Data.EquipmentGainMethod.CityShop, weaponType) where !EquipmentLogic.IsSpecial(e) orderby e.Id ascending select e).Last();
                // A special current item is never swapped out.
                if (!EquipmentLogic.IsSpecial(currentWeapon) && currentWeapon.Property < cityWeapon.Property) {
                    GeneralLogic.PurchaseEquipment(general, cityWeapon);
                    break;
                }

                Data.Equipment currentArmor = general.GetArmor();
                Data.Equipment cityArmor = (from e in GameData.GetEquipmentsByType(Data.EquipmentGainMethod.CityShop, currentArmor.Type) where !EquipmentLogic.IsSpecial(e) orderby e.Id ascending select e).Last();
                if (!EquipmentLogic.IsSpecial(currentArmor) && currentArmor.Property < cityArmor.Property) {
                    GeneralLogic.PurchaseEquipment(general, cityArmor);
                    break;
                }
            }
        }

        public static DuelCommand Duel_Command(DuelGeneral ai, DuelGeneral player) {
            GeneralWrapper aiGeneral = ai.General;
            GeneralWrapper playerGeneral = player.General;

            int forceGap = aiGeneral.Force - playerGeneral.Force;
            int staminaGap = aiGeneral.CurrentStamina - playerGeneral.CurrentStamina;
            int defaultValue = 50;
            // Attack chance starts at 50, plus 0.7 times the force gap, plus 0.3 times the stamina
            // gap, plus or minus 10 noise, clamped to 0 to 100; defence takes the rest. Example:
            // force gap 10, stamina gap -20, noise 0 gives 51.
            int attackRate = (int)GameMath.Clamp((defaultValue + forceGap * 0.7f + staminaGap * 0.3f) + GameMath.Rand(-10, 10), 0f, 100f);
            int defenseRate = 100 - attackRate;
            int shootRate = 0; 
            int tapRate = 0;
            int stopRate = 0;
            int changeRate = 0;

            // Below half stamina, shoot gets 20 and attack and defence lose 10 each. Below a
            // third, shoot gets 30, attack loses 20 and defence 10.
            if (aiGeneral.CurrentStamina < aiGeneral.Stamina / 2 && aiGeneral.CurrentStamina >= aiGeneral.Stamina / 3) {
                attackRate -= 10;
                defenseRate -= 10;
                shootRate = 20;
            }else if (aiGeneral.CurrentStamina < aiGeneral.Stamina / 3) {
                attackRate -= 20;
                defenseRate -= 10;
                shootRate = 30;
            }
            
            // A weighted edge (0.6 force, 0.4 stamina), clamped to the shoot share, moves weight
            // from shoot back into the other two. Two thirds go to attack if ahead in stamina,
            // otherwise to defence. Example: shoot 20 and edge 12 leave shoot 8, defence +4,
            // attack +8.
            int fluctuation = (int)GameMath.Clamp((forceGap * 0.6f + staminaGap * 0.4f), 0f, shootRate);
            if (fluctuation > 0) {
                shootRate -= fluctuation;
                if (staminaGap >= 0) {
                    defenseRate += fluctuation / 3;
                    attackRate += fluctuation * 2 / 3; 
                } else {
                    defenseRate += fluctuation * 2 / 3;
                    attackRate += fluctuation / 3;
                }
            }
            float induceBonus = 0;
            CoreMethod.Duel_Induce(ai, player, out induceBonus);
            // An induce bonus of 0.25 or more turns the shoot share plus 20 into change chance and
            // clears shoot.
            if (induceBonus >= 0.25f) {
                changeRate = 20 + shootRate;
                attackRate -= 10;
                defenseRate -= 10;
                shootRate = 0;
            }
            
            // Below a third of stamina while the player has half or more, stop gets 20 and attack
            // and defence lose 10 each.
            if (aiGeneral.CurrentStamina <= aiGeneral.Stamina / 3 && playerGeneral.CurrentStamina >= playerGeneral.Stamina / 2) {
                stopRate = 20;
                attackRate -= 10;
                defenseRate -= 10;
            }

            // Under 10 current stamina, the stop share is moved to tap.
            if (aiGeneral.CurrentStamina < 10) {
                tapRate = stopRate;
                stopRate = 0;
            }

            // 遇到非实体不能处斩
            if (aiGeneral.Data.Form == GeneralForm.Ghost || aiGeneral.Data.Form == GeneralForm.Boss) {
                shootRate += tapRate;
                tapRate = 0;
            }
            
            // 遇到不是有实体不能怀柔
            if (aiGeneral.Data.Status != GeneralStatus.Employed)
            {
                stopRate += tapRate;
                shootRate += changeRate;
                tapRate = changeRate = 0;
            }
            
            // Possibility picks an index using the six weights. Index i is returned as DuelCommand
            // value i + 1, so the weight order must match the enum.
            int rand = GameMath.Possibility(new int[] { attackRate, defenseRate, shootRate, changeRate, stopRate, tapRate });
            return (DuelCommand)(rand + 1);
        }

        #region Fight AI
        /// <summary>
        /// Call this before each fight so the flags from the previous fight do not carry over into
        /// FIght_AICommand.
        /// </summary>
        internal static void FIght_AIPrepare() {
            _AI_Fight_InDanger = false;
            _AI_Fight_Leader_Dying = false;
            _AI_Fight_EnterDyingTurn = 999;
        }

        internal static FightCommand FIght_AICommand() {
            Fight fight = FightLogic.Current;
            FightArmy player = fight.PlayerArmy;
            FightUnit playerLeader = player.Leader;
            GeneralWrapper playerGen = player.BattleArmy.General;
            
            FightArmy ai = fight.AIArmy;
            FightUnit aiLeader = ai.Leader;
            GeneralWrapper aiGen = ai.BattleArmy.General;
            
            int aiAmount = FightArmyLogic.GetArmyAmount(ai, false);
            int playerAmount = FightArmyLogic.GetArmyAmount(player, false);
            
            // The force ratio scales the AI's headcount. Example: 300 AI troops including the
            // leader, force 80 against 40, gives 600 against a player's 250. aiForce is true, and
            // aiForceMuch is true since 600 > 500.
            float forceRate = (float)aiGen.Force / playerGen.Force;
            bool aiForceMuch = (aiAmount + aiLeader.Amount) * forceRate > (playerAmount + playerLeader.Amount) * 2;
            bool aiForce = (aiAmount + aiLeader.Amount) * forceRate > (playerAmount + playerLeader.Amount);

            int intelligenceGap = aiGen.Intelligence - playerGen.Intelligence;
            int forceGap = aiGen.Force - playerGen.Force;
            int dice = GameMath.Rand(-10, 10);
            
            // masterAlert is true when the AI's force advantage exceeds its intelligence advantage
            // over the player, give or take 10.
            bool masterAlert = (forceGap - intelligenceGap + dice) > 0;
            // soWeakAlert lets the AI general unit itself advance on a smaller, weaker player army
            // of 200 or fewer.
            bool soWeakAlert = aiAmount > playerAmount && playerAmount <= 200 && aiGen.Force > playerGen.Force;

            // superFullLogic gates the flee decisions. It needs difficulty above Pawn or an AI
            // leader unit with more than 10 troops.
            bool superFullLogic = (GameDifficulty.HigherThanPawn || aiLeader.Amount > 10);

            // aiFounts counts enemy units currently attacking the AI leader unit.
            int aiFounts = FightFieldLogic.FindAttackingEnemies(aiLeader).Length;

            int troopContacts = ai.Units.Where(u => u.Type != FightUnitType.General).Sum(u => FightFieldLogic.FindAttackingEnemies(u).Length);

            FightUnit[] enemiesInRage = FightFieldLogic.GetEnemyByRange(aiLeader, 3);

            // Strategy points are spent before any unit command is set.
            Fight_AI_ThinkStrategy();
            
            // Skills may change masterAlert before it is used below.
            SkillLogic.AI_ApplyeFightStart(fight,ref masterAlert);
            
            foreach (FightUnit au in ai.Units) {
                if (au.Status == FightUnitStatus.Dead || au.Status == FightUnitStatus.Flee) { 
                    continue;
                }
                // When the player defends, AI troop units advance by default.
                if (fight.PlayerSide == FightSide.Defender && au.Type != FightUnitType.General) {
                    au.Command = FightCommand.Forward;
                }
                // Troops advance on overwhelming force, masterAlert or existing contact when not
                // in a castle, and whenever enemies are within 3 of the AI leader. Because of
                // precedence the castle test covers only the first three.
                if ((aiForceMuch || masterAlert || troopContacts > 0) && !fight.InCastle || enemiesInRage.Length > 0) {
                    if (au.Type != FightUnitType.General) {
                        au.Command = FightCommand.Forward;
                    }
                    else if (soWeakAlert) {
                        au.Command = FightCommand.Forward;
                    }
                }
                if (au.Type == FightUnitType.General) {
                    int nearByEnemyAmount = FightFieldLogic.FindAttackingEnemies(au).Sum(u => u.Amount);
                    // A general unit flees when its leader is dying, the AI is not overwhelming,
                    // and the attackers on it exceed 100 times the force ratio, with
                    // superFullLogic on. It advances when pressed that hard, or in a small fight
                    // it leads on force; otherwise it waits. Example: ratio 0.8 makes 80 the
                    // threshold.
                    if (FightArmyLogic.IsLeaderDying(ai) && !aiForceMuch && nearByEnemyAmount > 100f * forceRate && superFullLogic) {
                        au.Command = FightCommand.Flee;
                    }else if (nearByEnemyAmount >= 100f * forceRate || aiAmount < 100 && playerAmount < 100 && aiForce) {
                        au.Command = FightCommand.Forward;
                    } else {
                        au.Command = FightCommand.Wait;
                    }
                }
                if (au.Type != FightUnitType.General) {
                    // Any enemy on the leader pulls troop units back to Defence. Once the leader
                    // is clear, Defence falls back to Wait.
                    if (aiFounts > 0) {
                        au.Command = FightCommand.Defence;
                    } else if (au.Command == FightCommand.Defence) {
                        au.Command = FightCommand.Wait;
                    }
                }
            }

            // Records the turn on which the leader is first seen dying.
            if (!_AI_Fight_Leader_Dying && FightArmyLogic.IsLeaderDying(ai)) {
                _AI_Fight_Leader_Dying = true;
                _AI_Fight_EnterDyingTurn = fight.Turn;
            }
            if (!_AI_Fight_InDanger && !aiForceMuch && FightArmyLogic.IsWeak(ai)) {
                _AI_Fight_InDanger = true;
            }

            if (_AI_Fight_Leader_Dying || _AI_Fight_InDanger) {
                // After FIGHT_FLEE_TURNS, a flagged leader flees when it is engaged while dying,
                // or when it is outmatched while the army is in danger.
                if (fight.Turn > GameParams.FIGHT_FLEE_TURNS && aiLeader.Status != FightUnitStatus.Capture && aiLeader.Status != FightUnitStatus.Dead && superFullLogic) {
                    if (aiFounts > 0 && _AI_Fight_Leader_Dying || !aiForce && _AI_Fight_InDanger) {
                        aiLeader.Command = FightCommand.Flee;
                    }
                }                
            }

            // When FightArmyLogic reports Stop on the AI army, the leader waits regardless of the
            // flee decision above.
            if (FightArmyLogic.HasStrategy(ai, FightStrategy.Stop)) {
                aiLeader.Command = FightCommand.Wait;
            }
            
            if (_AI_Fight_Leader_Dying) {
                int maxPoperity = GameMath.Max(aiGen.Force, aiGen.Intelligence);
                // lastStand holds when the turns spent dying exceed max(force, intelligence) /
                // Rand(6, 7) + Rand(5, 10) and the fight is past turn 5. Example: 90 / 6 + 7 gives
                // 22 turns.
                bool lastStand = fight.Turn - _AI_Fight_EnterDyingTurn > maxPoperity / GameMath.Rand(6, 7) + GameMath.Rand(5, 10) 
                                 && fight.Turn > 5;
                FightUnitDirection back = FightArmyLogic.GetBackwardDirection(ai);
                Point fleeLocation = FightUnitLogic.GetFleeLocation(aiLeader);
                // lastChance holds when the leader is off columns 0 and 19 and has no cell toward
                // its flee location.
                bool lastChance = aiLeader.Location.X > 0 && aiLeader.Location.X < 19 &&
                                  FightFieldLogic.FindTowardLocation(aiLeader, fleeLocation, back) == null;

                int reserveLoyal = SkillLogic.ApplyFightAIFleeFixRate(aiGen);
                // The capture roll uses fleeRate minus loyalty out of 100. Example: rate 2, skill
                // reserve 0 and loyalty 80 gives 110 - 80 = 30.
                int fleeRate = 116 - GameDifficulty.RateSmallToBig * 3 + reserveLoyal;
                // Loyalty above 90 plus the reserve lowers the troop threshold. Example: loyalty
                // 95 with no reserve gives a fix of 5.
                int fleeFix = GameMath.Clamp(aiGen.Loyal - 90 - reserveLoyal, 0, 99999);
                float fleeBar = 0.5f + GameDifficulty.RateBigToSmall * 0.5f;
                if (lastChance) {
                    aiLeader.Command = FightCommand.Wait;
                }

                if (aiLeader.Amount > 0) {
                    // The leader unit is at risk when its troops are under 10 times a random
                    // fraction around fleeBar, minus fleeFix. Example: fleeBar 1 gives 5 to 10 for
                    // lastStand and 10 to 15 for lastChance.
                    if (aiLeader.Amount < 10f * GameMath.Rand(fleeBar - 0.5f, fleeBar) - fleeFix && lastStand ||
                        aiLeader.Amount < 10f * GameMath.Rand(fleeBar, fleeBar + 0.5f) - fleeFix && lastChance) { 
                        if (aiFounts > 0 && GameMath.Rate(fleeRate - aiGen.Loyal, 100)
                            && aiGen.Data.Status == GeneralStatus.Employed
                            && aiGen.Data.Form != GeneralForm.Boss
                            && aiGen.Data.Form != GeneralForm.Ghost
                            && !KingdomLogic.IsTarget(playerGen.Data.GetKingdom())
                            ) {
                            // The leader is captured on the spot when engaged, the roll passes,
                            // the general is employed and is neither boss nor ghost, and
                            // KingdomLogic.IsTarget is false for the player's kingdom.
                            aiLeader.Status = FightUnitStatus.Capture;
                        }
                    }
                }
            }

            FightUnit firstTroop = ai.Units.FirstOrDefault(u => u.Type != FightUnitType.General);
            // Returns Flee when the leader flees, otherwise the first troop unit's command, or the
            // leader's when there is no troop unit.
            return aiLeader.Command == FightCommand.Flee ? FightCommand.Flee : firstTroop == null ? aiLeader.Command : firstTroop.Command;
        }

        private static void Fight_AI_ThinkStrategy() {
            Fight fight = FightLogic.Current;
            FightArmy player = fight.PlayerArmy;
            FightUnit playerLeader = player.Leader;
            GeneralWrapper playerGen = player.BattleArmy.General;

            FightArmy ai = fight.AIArmy;
            FightUnit aiLeader = ai.Leader;
            GeneralWrapper aiGen = ai.BattleArmy.General;
            
            int aiAmount = FightArmyLogic.GetArmyAmount(ai, false);
            int playerAmount = FightArmyLogic.GetArmyAmount(player, false);
            
            float rate = (float)aiGen.Force / playerGen.Force;
            bool aiForceMuch = (aiAmount + aiLeader.Amount) * rate > (playerAmount + playerLeader.Amount) * 2;
            
            int playerFounts = FightFieldLogic.FindAttackingEnemies(playerLeader).Length;

            int troopContacts = ai.Units.Where(u => u.Type != FightUnitType.General).Sum(u => FightFieldLogic.FindAttackingEnemies(u).Length);
            
            
            int stopPoint = SkillLogic.ApplyFightStrategyCost(ai, FightStrategy.Stop);
            int longBowPoint = SkillLogic.ApplyFightStrategyCost(ai, FightStrategy.LongBow);
            int raisePoint = SkillLogic.ApplyFightStrategyCost(ai, FightStrategy.Raise);
            int fireArchorPoint = SkillLogic.ApplyFightStrategyCost(ai, FightStrategy.FireArrow);
            int bombPoint = SkillLogic.ApplyFightStrategyCost(ai, FightStrategy.Bomb);

            // Stop is used when the player's leader is engaged, or when a weak player leader is
            // fleeing, unless the player army already has Stop.
            if (playerFounts > 0 || (playerGen.IsWeak() && playerLeader.Command == FightCommand.Flee)) {
                if (ai.StrategyPoint >= stopPoint && !FightArmyLogic.HasStrategy(player, FightStrategy.Stop)) {
                    FightArmyLogic.UseStrategy(ai, FightStrategy.Stop);
                }
            }
            
            int archers = FightArmyLogic.GetUnitAmountByType(ai, FightUnitType.Archer, false);
            int longBowArchers = ai.Units.Count(u => u.Type == FightUnitType.Archer && FightFieldLogic.FindBestTarget(u, false, GameParams.FIGHT_ARCHER_LONGBOW_RANGE, false) != null);

            // Long bow needs 200 archers and at least two archers with a long-bow target. It fires
            // when the player has LongBow, or when fire arrows are unaffordable and the AI is not
            // overwhelming. It is only considered below General difficulty or outside a castle.
            if (GameDifficulty.LowerThanGeneral || !fight.InCastle) {
                // 当玩家在城墙下时，不使用长弓。只使用飞箭！
                if (archers >= 200 && ai.StrategyPoint >= longBowPoint && longBowArchers > 1) {
                    if (FightArmyLogic.HasStrategy(player, FightStrategy.LongBow) || ai.StrategyPoint < fireArchorPoint && !aiForceMuch) {
                        FightArmyLogic.UseStrategy(ai, FightStrategy.LongBow);
                    }
                }
            }

            int fireArrowArchers = ai.Units.Count(u => u.Type == FightUnitType.Archer && FightFieldLogic.FindBestTarget(u, true, 1, false) != null);
            // Fire arrow needs 200 archers and at least three with an adjacent target. It fires
            // when Raise is unaffordable and the AI is not overwhelming, or when AdaptSkill
            // reports skill 108 for the player general.
            if (archers >= 200 && ai.StrategyPoint >= fireArchorPoint && fireArrowArchers > 2) {
                if (ai.StrategyPoint < raisePoint && !aiForceMuch || SkillLogic.AdaptSkill(playerGen.Data, 108)) {
                    FightArmyLogic.UseStrategy(ai, FightStrategy.FireArrow);
                }
            }
            
            // Raise is used when troops are in contact and the AI is not overwhelming, if Bomb is
            // unaffordable or the army has at least 300 troops.
            if (ai.StrategyPoint >= raisePoint) {
                if (ai.StrategyPoint < bombPoint || aiAmount >= 300) {
                    if (troopContacts > 0 && !aiForceMuch) {
                        FightArmyLogic.UseStrategy(ai, FightStrategy.Raise);
                    }
                }

            }

            // Bomb aims at the square around the cell two steps ahead of the leader. It is used
            // only when enemy troops there total more than 1 and no AI unit stands inside.
            if (ai.StrategyPoint >= bombPoint && ai.General.Intelligence >= GameParams.FIGHT_BOMB_INTERLLIGENCE) {
                FightUnitDirection dir = FightArmyLogic.GetForwardDirection(ai);
                Point target = aiLeader.Location + (dir == FightUnitDirection.Left ? Point.Left : Point.Right) * 2;
                Point[] aroundPoints = FightFieldLogic.GetSquarePoints(target);
                int amount = player.Units.Where(u => aroundPoints.Contains(u.Location)).Sum(u => u.Amount);
                int ownAmount = ai.Units.Where(u => aroundPoints.Contains(u.Location)).Sum(u => u.Amount);
                if (amount > 1 && ownAmount == 0) {
                    FightArmyLogic.UseStrategy(ai, FightStrategy.Bomb);
                }
            }
        }

        /// <summary>
        /// Outside a castle a random format comes from GameMath.Rand(1, 4). When the AI holds the
        /// castle it uses Castle. When the AI attacks a castle, an intelligence roll picks Goose
        /// with under four cavalry units and Castle otherwise; if the roll fails, format 1 or 2 is
        /// chosen at random.
        /// </summary>
        internal static FightFormat Fight_AI_SelectFormat(Fight fight) {
            if (fight.InCastle) {
                
                if ((fight.PlayerSide == FightSide.Attacker)) {
                    // 玩家在城外进攻，AI守城
                    return FightFormat.Castle;
                }
                
                GeneralWrapper ai = fight.AIArmy.General;
                int cavarys = CoreMethod.Fight_GetUnitCountByType(ai, false)[FightUnitType.Cavary];
                if (GameMath.Rate(ai.Intelligence, 100)) {
                    return cavarys < 4 ? FightFormat.Goose : FightFormat.Castle;
                }
                return (FightFormat)GameMath.Rand(1, 2);
                
            }
            return (FightFormat)GameMath.Rand(1, 4);
        }

        #endregion Fight AI End
        
        /// <summary>
        /// CheckAndAdapt runs before and after the administrative steps so the play state is
        /// adjusted around them.
        /// </summary>
        public static GameEvent[] Kingdom_Domination(Data.Kingdom kingdom, Data.GamePlay play) {
                GamePlayLogic.CheckAndAdapt(play);
                GameEvent[] strategyEvents = _kingdom_Strategy(kingdom, play);
                Kingdom_AI_Adjustment(kingdom);
                GameEvent[] otherMethodEvents = Kingdom_AI_Admin(kingdom, play);
                Kingdom_AI_Adjustment(kingdom);
                GamePlayLogic.CheckAndAdapt(play);

                GameEvent[] battleEvents = _kingdom_Battle_OtherCity(kingdom, play);
                // An empty event list means no battle against another kingdom was created, so a
                // neutral city is tried instead.
                if (battleEvents.Length == 0) {
                    battleEvents = _kingdom_Battle_EmptyCity(kingdom, play);
                }
                
                List<GameEvent> events = new List<GameEvent>();
                
                events.AddRange(strategyEvents);
                
                //城市管理
                events.AddRange(otherMethodEvents);
                
                events.AddRange(battleEvents);
                return events.ToArray();
        }
        
        private static GameEvent[] _kingdom_Battle_EmptyCity(Data.Kingdom kingdom, Data.GamePlay play) {
            List<GameEvent> events = new List<GameEvent>();
            Battle battle = Kingdom_AttackEmptyCity(kingdom);
            if (battle != null) {
                // Taking a neutral city costs one command.
                play.CommandCount -= 1;

                GameEvent attackEmptyCityEvent = new GameEvent(GameEventType.AttackOtherCity, "进攻无主城市");
                attackEmptyCityEvent.RelatedBattle = battle;
                attackEmptyCityEvent.Description = $"{UIHelper.Success(kingdom.Name)}" +
                                                    $"开始进攻{UIHelper.Warning(battle.TargetCity.Name)}";
                events.Add(attackEmptyCityEvent);


                // Kingdom_AttackEmptyCity already set WinSide to Attack, so finalizing settles the
                // battle as a capture.
                BattleLogic.FinalizeBattle(battle);


                GameEvent resultEvent = new GameEvent(GameEventType.AttackSuccess, "成功占领无主城市");
                resultEvent.RelatedBattle = battle;
                resultEvent.Description = $"{UIHelper.Success(kingdom.Name)}" + $"成功占领{UIHelper.Warning(battle.TargetCity.Name)}";
                events.Add(resultEvent);
            }
            return events.ToArray();
        }

        private static GameEvent[] _kingdom_Battle_OtherCity(Data.Kingdom kingdom, Data.GamePlay play) {
            List<GameEvent> events = new List<GameEvent>();
            Battle battle = Kingdom_AttackOtherKingdomCity(kingdom);
            if (battle != null) {

                // Change Attack Name To Defence
                GameEvent attackOtherCityEvent = battle.PlayerSide == BattleSide.Defence ?
                    new GameEvent(GameEventType.AttackPlayerCity, "进攻我方城市") :
                    new GameEvent(GameEventType.AttackOtherCity, "进攻他方城市");
                attackOtherCityEvent.RelatedBattle = battle;
                attackOtherCityEvent.Description = $"{UIHelper.Success(kingdom.Name)}" +
                                                    $"开始进攻{UIHelper.Warning(battle.TargetKingdom.Name)}的{UIHelper.Warning(battle.TargetCity.Name)}";
                events.Add(attackOtherCityEvent);

                // Only battles where the player is not defending are simulated and finalized here.
                // A battle against the player's city is returned with just the opening event.
                if (attackOtherCityEvent.Type == GameEventType.AttackOtherCity) {
                    // Emulate The Battle
                    Kingdom_EmulateBattle(battle);
                    events.Add(GameEventLogic.GetBattleResultEvent(battle));
                    BattleLogic.FinalizeBattle(battle);
                    // An extinction event is added when the defeated kingdom's status is Extinct
                    // after finalizing.
                    if (battle.TargetKingdom.Status == KingdomStatus.Extinct) {
                        events.Add(new GameEvent(GameEventType.Extinct, "势力灭亡") {
                            Description = $"{UIHelper.Danger(battle.TargetKingdom.Name)}退出历史舞台,永远消逝在历史的长河中!"
                        });
                    }
                }
            }
            return events.ToArray();
        }

        private static GameEvent[] _kingdom_Strategy(Data.Kingdom kingdom, Data.GamePlay play) {
            List<GameEvent> events = new List<GameEvent>();
            GameEvent sowDiscortEvent = Kingdom_SowDiscort(kingdom, play);
            if (sowDiscortEvent != null) {
                events.Add(sowDiscortEvent);
            }
            return events.ToArray();
        }
        
        /// <summary>
        /// Only City_Search returns events; the other steps act directly on the kingdom and its
        /// cities.
        /// </summary>
        private static GameEvent[] Kingdom_AI_Admin(Data.Kingdom kingdom, Data.GamePlay play) {
            List<GameEvent> events = new List<GameEvent>();
            events.AddRange(City_Search(kingdom));
            City_RecruitArmyKingdom(kingdom);
            City_Prevention(kingdom, play);
            City_DevelopCity(kingdom, play);
            City_CureGeneralsKingdom(kingdom);
            City_StudyGenerals(kingdom);
            City_BuyEquipments(kingdom);
            return events.ToArray();
        }

        /// <summary>
        /// Leaders are assigned before general balancing because balancing reads each city's
        /// LeaderId. Troops are redistributed after that, across the generals now in place, and
        /// resources are moved last.
        /// </summary>
        private static void Kingdom_AI_Adjustment(Data.Kingdom kingdom) {
            
            Kingdom_AssignCityLeader(kingdom);
            Kingdom_BalanceCityGenerals(kingdom);
            Kingdom_AdjustArmy(kingdom);

            Kingdom_BalanceCityResource(kingdom);
        }
        #region Worth Notice New 1.2.20 
        /// <summary>
        /// Shorter pass for a running AI kingdom. Recruitment sits between two adjustments so the
        /// new troops are pooled and spread.
        /// </summary>
        internal static void Kingdom_AI_Strategy(Data.Kingdom kingdom) {
            if ((kingdom != null) 
                && kingdom.Status == KingdomStatus.Running && KingdomLogic.IsAI(kingdom)) {
                Kingdom_AI_Adjustment(kingdom);
                City_RecruitArmyKingdom(kingdom);
                Kingdom_AI_Adjustment(kingdom);
                City_CureGeneralsKingdom(kingdom);
            }
        }

        /// <summary>
        /// The same pass scoped to one city's recruitment and cure, with full kingdom adjustments
        /// before and after.
        /// </summary>
        internal static void City_AI_Strategy(Data.City city) {
            Data.Kingdom kingdom = city.GetKingdom();
            if ((kingdom != null) && kingdom.Status == KingdomStatus.Running && KingdomLogic.IsAI(kingdom)) {
                Kingdom_AI_Adjustment(kingdom);
                City_RecruitArmyCity(city);
                Kingdom_AI_Adjustment(kingdom);
                City_CureGeneralsCity(city);
            }
        }

        internal static GameEvent Kingdom_SowDiscort(Data.Kingdom kingdom, Data.GamePlay play) {
            if (play.CommandCount <= 0) {
                return null;
            }
            // Candidate cities are the neighbours of every owned city, with duplicates removed.
            List<short> cityIds = new List<short>();
            foreach (Data.City city in kingdom.GetCities()) {
                cityIds.AddRange(city.ConnectedCityIds);
            }
            short[] kingdomConnectedCityIds = cityIds.Distinct().ToArray();
            GameEvent strategyEvent = null;

            // 野心越大，更好离间，拉：势力越弱 | 更易拉拢 | 
            float ambitiousRate = kingdom.Ambitious / 100f;

            Data.General firstMan = (from g in kingdom.GetGenerals() orderby g.Intelligence descending select g).First();
            // More ambition raises the loyalty cut-off. Example: ambition 100 gives
            // GENERAL_BETRAY_LOYAL + 1, and ambition 0 gives it minus 9.
            int betrayLoyal = GameMath.Int(GameParams.GENERAL_BETRAY_LOYAL - 10 * (1 - ambitiousRate) + 1);
            // Picks the least loyal employed general in a neighbouring foreign city under the
            // cut-off. First on the acting general above throws if the kingdom has none.
            Data.General recuriter = (from g in GameData.GetActiveGenerals() where kingdomConnectedCityIds.Contains(g.CityId) && g.Status == GeneralStatus.Employed && g.GetCity().KingdomId != kingdom.Id && g.Loyal < betrayLoyal orderby g.Loyal ascending select g).FirstOrDefault();
            // Tries a defection on a kingdom roll; only success costs a command. If the roll fails
            // or there is no candidate, the sow-discord branch runs with its own roll and a lower
            // cut-off.
            if (CoreMethod.AI_Kingdom_Posible(kingdom, 0.5f * GameDifficulty.RateSmallToBig) && recuriter != null) {
                Data.Kingdom enemyKingdom = recuriter.GetKingdom();
                if (GeneralLogic.InstigateDefection(firstMan, recuriter)) {
                    strategyEvent = new GameEvent(GameEventType.Instigate, "策反他方武将") {
                        Reporter = recuriter,
                        Description = $"{UIHelper.Warning(kingdom.Name)}已经成功策反{UIHelper.Warning(enemyKingdom.Name)}的{UIHelper.Danger(recuriter.Name)},{UIHelper.Danger(recuriter.Name)}加入{UIHelper.Warning(kingdom.Name)}!"
                    };
                    play.CommandCount -= 1;
                }
            }
            else {
                int dangerLoyal = GameMath.Int(GameParams.GENERAL_DANGER_LOYAL - 10 * (1 - ambitiousRate) + 1);
                Data.General sower = (from g in GameData.GetActiveGenerals() where kingdomConnectedCityIds.Contains(g.CityId) && g.Status == GeneralStatus.Employed && g.GetCity().KingdomId != kingdom.Id && g.Loyal < dangerLoyal orderby g.Loyal ascending select g).FirstOrDefault();
                if (CoreMethod.AI_Kingdom_Posible(kingdom, 0.5f * GameDifficulty.RateSmallToBig) && sower != null && GeneralLogic.SowDiscord(firstMan, sower) > 0) {
                    // 离间非AI势力 制作事件报告
                    if (sower.GetKingdom() == play.PlayerKingdom) {
                        strategyEvent = new GameEvent(GameEventType.Sow, "离间他方武将") {
                            Description = $"{UIHelper.Warning(kingdom.Name)}正在试图离间{UIHelper.Warning(sower.GetCity().GetKingdom().Name)}的{UIHelper.Danger("武将")}"
                        };
                    }
                    // Any successful discord costs a command, but an event is made only when the
                    // target belongs to the player.
                    play.CommandCount -= 1;
                }
            }
            return strategyEvent;
        }

        internal static Battle Kingdom_AttackEmptyCity(Data.Kingdom kingdom) {
            List<short> cityIds = new List<short>();
            foreach (Data.City city in kingdom.GetCities()) {
                cityIds.AddRange(city.ConnectedCityIds);
            }
            // Neutral neighbours, most developed first.
            Data.City[] cities = (from c in cityIds.Distinct().Select(GameData.GetCityById) where c.KingdomId == KingdomId.Neutral orderby c.DevelopmentScore descending select c).ToArray();
            Data.City targetCity = null;
            float minCityForceScore = 9999;
            // Search for possible cities
            foreach (Data.City city in cities) {
                // Picks the neutral city whose strongest enemy neighbour, scaled by that kingdom's
                // adjust rate, is weakest; a city with none counts as 0. Strict comparison keeps
                // the more developed city on ties, and a threat must be under 9999 to be picked.
                Data.City enemyCity = city.TopEnemyCity;
                float score = enemyCity == null ? 0 : enemyCity.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(enemyCity.GetKingdom(), 1f);
                if (score < minCityForceScore) {
                    targetCity = city;
                    minCityForceScore = score;
                }
            }
            Battle battle = null;
            float forceRate = CoreMethod.AI_Kingdom_AdjustRate(kingdom, 1f);
            float reduceRate = CoreMethod.AI_Kingdom_ReduceRate(kingdom, 1f);
            // Braveness falls 1 percent per year played. Example: year 0 gives 0.8 and year 30
            // gives 0.5, each times reduceRate.
            float bravenessRate = (0.8f - GameData.CurrentPlay.PassYear * 0.01f) * reduceRate;
            if (targetCity != null) {
                List<Data.General> possibleGenerals = new List<Data.General>();
                // Generals are drawn from the strongest cities first.
                Data.City[] sourceCities = (from c in kingdom.GetCities() orderby c.ForceScore descending select c).ToArray();
                foreach (Data.City city in sourceCities) {
                    int cityForceScore = city.AllForceScore;
                    Data.City enemyCity = city.TopEnemyCity;
                    float score = enemyCity == null ? 0 : enemyCity.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(enemyCity.GetKingdom(), 1f);
                    IOrderedEnumerable<Data.General> generals = from g in city.GetGenerals() where g.Id != city.LeaderId orderby g.ForceScore ascending select g;
                    foreach (Data.General general in generals) {
                        // A general may leave only if the city's remaining force, times forceRate,
                        // still beats its own top enemy threat times braveness; the first one that
                        // cannot leave ends that city. Collection stops once the group beats the
                        // target's threat times braveness.
                        if ((cityForceScore - general.ForceScore) * forceRate > score * bravenessRate) {
                            possibleGenerals.Add(general);
                            cityForceScore -= general.ForceScore;
                            if (possibleGenerals.Sum(g => g.ForceScore) * forceRate > minCityForceScore * bravenessRate) {
                                break;
                            }
                        }
                        else {
                            break;
                        }
                    }
                    if (possibleGenerals.Sum(g => g.ForceScore) * forceRate > minCityForceScore * bravenessRate) {
                        break;
                    }
                }
                int forceScore = possibleGenerals.Sum(g => g.ForceScore);
                if (possibleGenerals.Count > 0 && forceScore * forceRate > minCityForceScore * bravenessRate) {
                    UnityEngine.Debug.Log($"{kingdom.Name} 考虑对空城 {targetCity.Name} 发起攻击!");
                    float baseRate = GameParams.AI_KINGDOM_ATTACKEMPTYCITY_DESIRE + GameDifficulty.RateSmallToBig * 0.1f + GameData.CurrentPlay.PassYear * 0.01f;
                    if (CoreMethod.AI_Kingdom_Posible(kingdom, baseRate)) {
                        Data.General leader = possibleGenerals.OrderByDescending(g => g.MilitaryScore).First();
                        // The general with the best military score leads. The corps carries no
                        // food or gold, and the battle data has no defender.
                        Data.BattleCorpsData sourceData = new Data.BattleCorpsData(BattleSide.Attack, 0, 0, leader.Id, possibleGenerals.Select(g => g.Id).ToArray());
                        Data.BattleData battleData = new Data.BattleData(Data.BattleSide.None, sourceData, null, targetCity.Id);
                        battle = new Battle(battleData, false);
                        // The winner is preset because there is no defender; the caller finalizes
                        // it.
                        battle.WinSide = BattleSide.Attack;
                    }
                }
            }
            return battle;
        }

        internal static Battle Kingdom_AttackOtherKingdomCity(Data.Kingdom kingdom) {
            Data.GamePlay play = GameData.CurrentPlay;
            Battle battle = null;
            // No attacks on other kingdoms during the first AI_BATTLE_SAFE_MONTHS.
            if (play.PassMonth <= GameParams.AI_BATTLE_SAFE_MONTHS) {
                return null;
            }
            List<short> cityIds = new List<short>();
            foreach (Data.City city in kingdom.GetCities()) {
                cityIds.AddRange(city.ConnectedCityIds);
            }
            // brave is a random threshold up to (100 - ambition) * 10 that the force advantage
            // must exceed. Example: ambition 100 makes it 0.
            float brave = GameMath.Rand(0, 100 - kingdom.Ambitious) * 10f;

            // 城市攻击计划
            List<AttackCityPlan> targetPlans = new List<AttackCityPlan>();

            
            // 城市裁剪
            IEnumerable<Data.City> cities =
                from c in cityIds.Distinct().Select(GameData.GetCityById)
                where c.KingdomId != KingdomId.Neutral && c.KingdomId != kingdom.Id &&
                !KingdomLogic.IsAlliance(kingdom, c.GetKingdom(), 1)
                select c;
            
            foreach (Data.City targetCity in cities) {
                // Kingdoms not run by the AI are off limits until Kingdom_GetAIWarSafeMonths have
                // passed.
                if ((play.PassMonth <= Kingdom_GetAIWarSafeMonths()) 
                    && !KingdomLogic.IsAI(targetCity.GetKingdom()))
                {
                    continue;
                }
                
                float forceRate = CoreMethod.AI_Kingdom_AdjustRate(kingdom, 1f);
                float reduceRate = CoreMethod.AI_Kingdom_ReduceRate(kingdom, 1f);

                List<Data.General> possibleGenerals = new List<Data.General>();
                Data.City[] sourceCities = (from c in kingdom.GetCities() orderby c.ForceScore descending select c).ToArray();
                
                // The pool is rebuilt for each target from every owned city, strongest first.
                // Strongest non-leaders are added while the city keeps positive force above its
                // strongest player-owned neighbour (other than the target) times reduceRate, and
                // while the general has more than AI_CITY_ARRACK_MIN_ARMY troops.
                foreach (Data.City city in sourceCities) {

                    int cityForceScore = city.ForceScore;
                    IEnumerable<Data.City> playerNeighbours = from c in city.GetConnectedCities()
                                                where c.KingdomId != kingdom.Id && c.Id != targetCity.Id &&
                                                c.KingdomId == play.PlayerKingdom.Id
                                                select c;
                    int maxCityForceScore = playerNeighbours.Count() == 0 ? 0 : playerNeighbours.Max(c => c.ForceScore);

                    IOrderedEnumerable<Data.General> generals = from g in city.GetGenerals() where g.Id != city.LeaderId orderby g.ForceScore descending select g;
                    foreach (Data.General general in generals) {
                        if (cityForceScore - general.ForceScore > maxCityForceScore * reduceRate && cityForceScore - general.ForceScore > 0 && general.Army > GameParams.AI_CITY_ARRACK_MIN_ARMY) {
                            possibleGenerals.Add(general);
                            cityForceScore -= general.ForceScore;
                        }else {
                            break;
                        }
                    }
                }

                int defenceArmy = System.Math.Min(targetCity.GetGenerals().Sum(g => g.Army), 10000);
                float maxMonthlyArmyFood = CoreMethod.Battle_MonthlyArmyFood(defenceArmy) * GameParams.BATTLE_ARMY_FOOD_ESTIMATE_RATE;
                // A defender short of food is discounted. Example: food at half the estimated need
                // halves its force score.
                float foodRate = maxMonthlyArmyFood > 0 && targetCity.Food < maxMonthlyArmyFood ? (targetCity.Food / maxMonthlyArmyFood) : 1;

                Data.Kingdom enemyKingdom = targetCity.GetKingdom();
                float enemyForceRate = CoreMethod.AI_Kingdom_AdjustRate(enemyKingdom, 1f);
                float defenceForceScore = targetCity.ForceScore * foodRate * enemyForceRate;
                float criticalPointRate = GameDifficulty.RateBigToSmall * 0.01f;
                // Tolerance drops 0.5 percent per year and by a difficulty term. For AI defenders
                // it is also scaled by their adjust rate.
                float forceGapRate = KingdomLogic.IsAI(targetCity.GetKingdom()) ? 
                    (1 - play.PassYear * 0.005f - criticalPointRate) * enemyForceRate :
                    1 - play.PassYear * 0.005f - criticalPointRate;
                int attackForceScore = possibleGenerals.Sum(g => g.ForceScore);

                float different = attackForceScore * forceRate - defenceForceScore * forceGapRate;
                UnityEngine.Debug.Log($"{kingdom.Name} 思考 攻击 {targetCity.Name} 可参战部队{attackForceScore} 参战优势率{forceRate} 防御方战力{defenceForceScore} 防御容忍率{forceGapRate} 战力差是 {different}");
                if (different > brave) {
                    targetPlans.Add(new AttackCityPlan() {
                        DifferentForce = different,
                        PossibleGenerals = possibleGenerals.ToArray(),
                        TargetCity = targetCity
                    });
                }
            }


            // 进攻他方，最多考虑3个目标
            AttackCityPlan[] bestPlans = targetPlans.OrderByDescending(p => p.DifferentForce).Take(3).ToArray();
            // Up to three plans are tried in order of advantage. The first that passes the food
            // check and the desire roll becomes the battle.
            for (int i = 0; i < bestPlans.Length; ++i) {
                Data.City targetCity = bestPlans[i].TargetCity;
                List<Data.General> possibleGenerals = bestPlans[i].PossibleGenerals.ToList();
                float targetForce = targetCity.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(kingdom, 1f);
                int maxCorps = CoreMethod.Battle_CorpsMaxGenerals(true);
                List<Data.General> generals = new List<Data.General>();
                int corpsForce = 0;
                // Random generals are drawn until the corps limit, the end of the plan, or a
                // ForceScore total above the target's adjusted force.
                for (int j = 0; j < maxCorps; ++j) {
                    Data.General possibleGeneral = GameMath.RandomItem(possibleGenerals);
                    corpsForce += possibleGeneral.ForceScore;
                    generals.Add(possibleGeneral);
                    possibleGenerals.Remove(possibleGeneral);
                    if (possibleGenerals.Count == 0 || corpsForce > targetForce) {
                        break;
                    }
                }
                int minMonthlyArmyFood = CoreMethod.Battle_MonthlyArmyFood(generals.Sum(g => g.Army));
                float reduceRate = CoreMethod.AI_Kingdom_ReduceRate(kingdom, 1f);
                // The food needed is one month's ration for the corps' troops, times the estimate
                // rate and reduceRate. Only the leader's own city is checked.
                int favorableFoodNeed = GameMath.Int(minMonthlyArmyFood * GameParams.BATTLE_ARMY_FOOD_ESTIMATE_RATE * reduceRate);
                Data.General sourceLeader = generals.OrderByDescending(g => g.MilitaryScore).First();
                Data.City sourceCity = sourceLeader.GetCity();
                UnityEngine.Debug.LogWarning($"{kingdom.Name} 准备对 {targetCity.Name} 发起攻击, 当前粮食{sourceCity.Food} 最低军粮{favorableFoodNeed}!");
                if (sourceCity.Food >= favorableFoodNeed) {
                    UnityEngine.Debug.LogWarning($"{kingdom.Name} 考虑对 {targetCity.Name} 发起攻击!");
                    // Desire is different for AI and player targets. Against the player it grows 1
                    // percent a year above Marshal difficulty, otherwise 0.5 percent.
                    float baseRate = KingdomLogic.IsAI(targetCity.GetKingdom()) ? GameParams.AI_KINGDOM_ATTACKOTHERCITY_DESIRE + GameDifficulty.RateSmallToBig * 0.1f + play.PassYear * 0.01f : GameParams.AI_KINGDOM_ATTACKPLAYERCITY_DESIRE + GameDifficulty.RateSmallToBig * 0.05f + play.PassYear * (GameDifficulty.HigherThanMarshal ? 0.01f : 0.005f);
                    if (CoreMethod.AI_Kingdom_Posible(kingdom, baseRate)) {
                        // Takes one month's food when the city has it, otherwise the larger of the
                        // favourable need and the stock minus 200. Gold taken is half the city's
                        // gold, at most 200.
                        int attackFoodNeed = sourceCity.Food >= minMonthlyArmyFood ? minMonthlyArmyFood : GameMath.Max(favorableFoodNeed, sourceCity.Food - 200);
                        int attackGoldNeed = System.Math.Min(sourceCity.Gold / 2, 200);
                        Data.BattleCorpsData sourceData = new Data.BattleCorpsData(BattleSide.Attack, attackFoodNeed, attackGoldNeed, sourceLeader.Id, generals.Select(g => g.Id).ToArray());
                        Data.General targetLeader = targetCity.GetLeader();
                        Data.General[] defenceGenerals = targetCity.TopGenerals;
                        int targetFood = targetCity.Food, targetGold = targetCity.Gold;
                        Data.BattleCorpsData targetData = new Data.BattleCorpsData(BattleSide.Defence, targetFood, targetGold, targetLeader.Id, defenceGenerals.Select(g => g.Id).ToArray());
                        Data.Kingdom player = GameData.CurrentPlay.PlayerKingdom;
                        // The side is Defence when the player owns the target, which makes the
                        // caller return the battle for the player instead of simulating it.
                        Data.BattleData battleData = new Data.BattleData(player.HasCity(targetCity) ? Data.BattleSide.Defence : Data.BattleSide.None, sourceData, targetData, targetCity.Id);
                        battle = new Battle(battleData, false);
                        break;
                    }
                }
            }
            return battle;
        }

        internal static void Kingdom_EmulateBattle(Battle battle) {
            float attackForceRate = CoreMethod.AI_Kingdom_AdjustRate(battle.SourceKingdom, 1f);
            float defenceForceRate = CoreMethod.AI_Kingdom_AdjustRate(battle.TargetKingdom, 1f);
            float attackReduceRate = CoreMethod.AI_Kingdom_ReduceRate(battle.SourceKingdom, 1f);
            float defenceReduceRate = CoreMethod.AI_Kingdom_ReduceRate(battle.TargetKingdom, 1f);

            float attackScore = battle.AttackCorps.AllArmies.Sum(g => g.General.Data.ForceScore) * attackForceRate;
            float defenceScore = battle.DefendCorps.AllArmies.Sum(g => g.General.Data.ForceScore) * defenceForceRate;

            float attackExpense = CoreMethod.Battle_MonthlyArmyFood(battle.AttackCorps.TotalArmy) * GameParams.BATTLE_ARMY_FOOD_ESTIMATE_RATE * attackReduceRate;
            float attackFoodRate = attackExpense > 0 && battle.AttackCorps.Food < attackExpense ? (battle.AttackCorps.Food / attackExpense) : 1;
            float defenceExpense = CoreMethod.Battle_MonthlyArmyFood(battle.DefendCorps.TotalArmy) * GameParams.BATTLE_ARMY_FOOD_ESTIMATE_RATE * defenceReduceRate;
            float defenceFoodRate = defenceExpense > 0 && battle.DefendCorps.Food < defenceExpense ? (battle.DefendCorps.Food / defenceExpense) : 1;

            // The attack wins only if its food-adjusted score beats the defence by a random factor
            // of 1.1 to 1.3. Example: 1200 against 1000 wins only when the factor rolls under 1.2.
            battle.WinSide = attackScore * attackFoodRate > defenceScore * defenceFoodRate * GameMath.Rand(1.1f, 1.3f) ? BattleSide.Attack : BattleSide.Defence;
            {
                UnityEngine.Debug.Log($"Attack Force:{attackScore} Attack Food Rate:{attackFoodRate} Attack Adjust Rate: {attackForceRate} <=> " +
                    $"Defence Force: {defenceScore} Defence Food Rate:{defenceFoodRate} Defence Adjust Rate: {defenceForceRate}");
            }
            int beforeAttackArmy = battle.AttackCorps.TotalArmy;
            int beforeDefendArmy = battle.DefendCorps.TotalArmy;



            foreach (GeneralWrapper general in battle.AttackCorps.Generals)
            {
                // Winners keep 11 to 50 percent of their troops and losers 0 to 10 percent, using
                // integer division.
                general.Army = general.Army * (battle.WinSide == BattleSide.Attack ? GameMath.Rand(11, 50) : GameMath.Rand(0, 10)) / 100;
            }
            foreach (GeneralWrapper general in battle.DefendCorps.Generals)
            {
                general.Army = general.Army * (battle.WinSide == BattleSide.Defence ? GameMath.Rand(11, 50) : GameMath.Rand(0, 10)) / 100;
            }

            // The experience multiplier grows with years played and shrinks with RateBigToSmall.
            float expRate = 1 + GameData.CurrentPlay.PassYear / (10f * GameDifficulty.RateBigToSmall);
            int armyDiffEnemy = (beforeDefendArmy - battle.DefendCorps.TotalArmy);

            // 武将在战斗中会获取经验值 = 战斗总获取经验 * (武力 + 智力)
            foreach (GeneralWrapper g in battle.AttackCorps.Generals) {
                // Attackers share the defender's losses, weighted by force plus intelligence.
                // Example: 1000 losses, 4 generals, force plus intelligence 150 and rate 1 gives
                // 375.
                int exp = GameMath.Int((float)armyDiffEnemy / battle.AttackCorps.Generals.Length * (g.Force + g.Intelligence) / 100f* expRate);
                CoreMethod.General_GetExperience(g.Data, exp);
            }
            int armyDiffSelf = (beforeAttackArmy - battle.AttackCorps.TotalArmy);
            foreach (GeneralWrapper g in battle.DefendCorps.Generals) {
                int exp = GameMath.Int((float)armyDiffSelf / battle.DefendCorps.Generals.Length * (g.Force + g.Intelligence) / 100f * expRate);
                CoreMethod.General_GetExperience(g.Data, exp);
            }
            // The turn count is twice GameMath.Rand(10, 30).
            battle.Turn = (short)(GameMath.Rand(10, 30) * 2);
            // costAdjust is 100 at rate 1, 80 at rate 2 and 60 at rate 3.
            int costAdjust = 100 - 20 * (GameDifficulty.RateSmallToBig-1);

            // Food cost uses the average of the troops before and after over battle.Date days.
            // Gold loses Date/30 of itself. Both are scaled by costAdjust, and food is clamped at
            // 0.
            battle.DefendCorps.Food = GameMath.Clamp(battle.DefendCorps.Food - CoreMethod.Battle_DailyArmyFood((beforeDefendArmy + battle.DefendCorps.TotalArmy) / 2) * battle.Date * costAdjust/100, 0, 99999);
            battle.DefendCorps.Gold = battle.DefendCorps.Gold - GameMath.Clamp(battle.DefendCorps.Gold * battle.Date / 30, 0, battle.DefendCorps.Gold) * costAdjust / 100;
            battle.AttackCorps.Food = GameMath.Clamp(battle.AttackCorps.Food - CoreMethod.Battle_DailyArmyFood((beforeAttackArmy + battle.AttackCorps.TotalArmy) / 2) * battle.Date * costAdjust/100, 0, 99999);
            battle.AttackCorps.Gold = battle.AttackCorps.Gold - GameMath.Clamp(battle.AttackCorps.Gold * battle.Date / 30, 0, battle.AttackCorps.Gold) * costAdjust / 100;

            // A winning attacker takes 30 to 50 percent of the defender's gold and food. A winning
            // defender takes 10 to 30 percent of the attacker's.
            if (battle.WinSide == BattleSide.Attack){
                // Attack First
                int gold = battle.DefendCorps.Gold * GameMath.Rand(30, 50) / 100;
                battle.DefendCorps.Gold -= gold;
                battle.AttackCorps.Gold += gold;
                int food = battle.DefendCorps.Food * GameMath.Rand(30, 50) / 100;
                battle.DefendCorps.Food -= food;
                battle.AttackCorps.Food += food;
            }else{
                int gold = battle.AttackCorps.Gold * GameMath.Rand(10, 30) / 100;
                battle.AttackCorps.Gold -= gold;
                battle.DefendCorps.Gold += gold;
                int food = battle.AttackCorps.Food * GameMath.Rand(10, 30) / 100;
                battle.AttackCorps.Food -= food;
                battle.DefendCorps.Food += food;
            }
            // Each non-king army on the losing side is captured with chance (100 - max(force,
            // intelligence)) out of 1000. Example: max 80 gives 20 in 1000.
            foreach (BattleArmy army in battle.WinSide == BattleSide.Attack ? battle.DefendCorps.AllArmies : battle.AttackCorps.AllArmies) {
                if (army.General.Equals(army.General.Data.GetKingdom().GetKing())) {
                    continue;
                }
                // GameMath.Rate is checked for each losing army on its own, so several can be
                // captured in one battle.
                if (GameMath.Rate(100 - GameMath.Max(army.General.Force, army.General.Intelligence), 1000)) {
                    army.Capture();
                }
            }
            
            // The losing attacker retreats to its source city. A losing defender retreats to the
            // best retreat city, or is dismissed when none exists.
            if (battle.WinSide == BattleSide.Defence) {
                // Attacker Flee to its own city
                battle.AttackCorps.Flee(battle.SourceCity);
            }else {
                City retreatCity = CoreMethod.Battle_GetBestRetreatCity(battle.TargetCity);
                if (retreatCity != null) {
                    battle.DefendCorps.Flee(retreatCity);
                }else {
                    battle.DefendCorps.Dismiss();
                }
            }
        }

        /// <summary>
        /// Above General difficulty the AI may attack player cities after 6 months, otherwise after
        /// 12.
        /// </summary>
        private static int Kingdom_GetAIWarSafeMonths() {
            return GameDifficulty.HigherThanGeneral ? 6 : 12;
        }
        #endregion region  Worth Notice  New 1.2.20 
        #endregion
        /// <summary>
        /// One candidate target: its force advantage over the defence and the generals that could
        /// join the attack.
        /// </summary>
        internal struct AttackCityPlan { 
            public float DifferentForce;
            public Data.City TargetCity;
            public Data.General[] PossibleGenerals;
        }
    }
}
