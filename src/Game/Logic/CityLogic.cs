/*
 * Extension methods on City carry out city commands: resource checks and transfers, recruiting,
 * moving and capturing generals, development, leader assignment, trade, and monthly upkeep. Most
 * methods change City and General fields directly and then rely on lookups such as GetGenerals,
 * GetLeader and GetKingdom to read the new membership. Order therefore matters: a general's CityId
 * or Status must change before AutoAssignLeader or TryEmpty re-reads the city. Attorney runs the
 * development, recruit, cure and study actions in a loop that spends play.CommandCount.
 * CityEveryMonth appends shortage events to the list it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;
using GameFramework;

namespace Game.Logic
{
    /// <summary>
    /// City actions with general.
    /// </summary>
    public static class CityLogic
    {
        /// <summary>
        /// All three amounts must be covered, and a shortfall in any one fails the whole check: 100
        /// food and 50 gold against a cost of 80 food and 60 gold returns false.
        /// </summary>
        public static bool HasResource(this City city, CityResource resource)
        {
            return city.Food >= resource.Food &&
                city.Gold >= resource.Gold &&
                city.Treasure >= resource.Treasure;
        }
        public static void AddResource(this City city, CityResource resource)
        {
            // Each amount is added as is, with no clamping to a maximum.
            city.Food += resource.Food;
            city.Gold += resource.Gold;
            city.Treasure += resource.Treasure;
        }
        public static void RemoveResource(this City city, CityResource resource)
        {
            // Each amount is subtracted as is; HasResource is not consulted here.
            city.Food -= resource.Food;
            city.Gold -= resource.Gold;
            city.Treasure -= resource.Treasure;
        }
        /// <summary>
        /// Recruit an general to this city.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="general"></param>
        /// <param name="recruitFee"></param>
        /// <returns></returns>
        public static bool RecruitGeneral(this City city, General general, int recruitFee = 0)
        {
            // Only Dismissed or Started generals can be recruited; any other status returns false
            // with no side effects.
            if (general.Status == GeneralStatus.Dismissed || general.Status == GeneralStatus.Started)
            {
                var kingdom = city.GetKingdom();
                // When the kingdom may not recruit this general, the general is sent roaming and
                // the call still returns false.
                if (CoreMethod.General_CanRecruitByKingdom(general, kingdom))
                {
                    // Status is saved before GainGeneral overwrites it with Employed, so the
                    // loyalty bonus below can still tell that the general was dismissed.
                    var status = general.Status;
                    // A Boss-form king turns the recruit into a ghost; under any other king, a
                    // ghost recruit is reset to the maximum level.
                    if (kingdom.GetKing().Form == GeneralForm.Boss)
                        GeneralLogic.AlterToGhost(general);
                    else if (general.Form == GeneralForm.Ghost)
                        general.Reset(GameParams.GENERAL_MAX_LEVEL);
                    GainGeneral(city, general);
                    // The fee is taken from gold after the general joins; the default of 0 leaves
                    // gold unchanged.
                    city.Gold -= recruitFee;
                    // Above pawn difficulty, an AI kingdom that re-hires a dismissed general
                    // raises loyalty by a roll between one eighth and one quarter of king plus
                    // general morality, times RateSmallToBig - 1, clamped to 1..General_TopLoyal.
                    // A moral of 80 rolls between 10 and 20.
                    if (GameDifficulty.HigherThanPawn && status == GeneralStatus.Dismissed && kingdom.IsAI())
                    {
                        var king = kingdom.GetKing();
                        var moral = king.Morality + general.Morality;
                        general.Loyal = GameMath.Clamp(general.Loyal + GameMath.Rand(moral / 8, moral / 4) * (GameDifficulty.RateSmallToBig - 1), 1, general.General_TopLoyal(king));
                    }
                    return true;
                }
                else
                    GeneralLogic.RoamCity(general);
            }
            return false;
        }

        /// <summary>
        /// Develop the farm.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="operater"></param>
        /// <param name="fee">Development fee.</param>
        /// <returns>The result.</returns>
        public static int DevelopFarm(this City city, General operater, int fee)
        {
            // Returns 0 without changing anything when gold cannot cover the fee; Attorney reads 0
            // as a failed command.
            if (city.Gold < fee)
                return 0;
            var result = operater.City_Farm(fee);
            // Morality rises by result/32 as a float, so a result of 16 adds 0.5. Special generals
            // gain no experience but still count toward career development.
            operater.General_AddMorality(result / 32f);
            if (!operater.IsSpecial)
                operater.General_GetExperience(result * 10);
            CountCareerDevelopment(operater, result);
            return result;
        }
        /// <summary>
        /// Develop the commerce.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="operater"></param>
        /// <param name="fee"></param>
        /// <returns></returns>
        public static int DevelopCommerce(this City city, General operater, int fee)
        {
            if (city.Gold < fee)
                return 0;
            var result = operater.City_Commercial(fee);
            // Uses the same rewards as DevelopFarm: result/32 morality, result*10 experience.
            operater.General_AddMorality(result / 32f);
            if (!operater.IsSpecial)
                operater.General_GetExperience(result * 10);
            CountCareerDevelopment(operater, result);
            return result;
        }
        /// <summary>
        /// Develop AntiDisaster.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="operater"></param>
        /// <param name="fee"></param>
        /// <returns></returns>
        public static int DevelopAntiDisaster(this City city, General operater, int fee)
        {
            if (city.Gold < fee)
                return 0;
            var result = operater.City_AntiDisaster(fee);
            // result / 20 is integer division here, so results below 20 add no morality and 45
            // adds 2. Experience is twice the farm and commerce rate.
            operater.General_AddMorality(result / 20);
            if (!operater.IsSpecial)
                operater.General_GetExperience(result * 20);
            CountCareerDevelopment(operater, result);
            return result;
        }
        public static int AddPopulation(this City city, General operater, int fee)
        {
            if (city.Gold < fee)
                return 0;
            // Population results are on a larger scale, so each reward is divided down: a result
            // of 500 gives 0.5 morality, 50 experience and 5 career points.
            var result = operater.City_AddPopulation(fee);
            operater.General_AddMorality(result / 1000f);
            if (!operater.IsSpecial)
                operater.General_GetExperience(result / 10);
            CountCareerDevelopment(operater, result / 100);
            return result;
        }
        /// <summary>
        /// Career development is counted only for generals whose kingdom is not AI-controlled.
        /// </summary>
        static void CountCareerDevelopment(General general, int result)
        {
            if (!general.GetKingdom().IsAI())
                general.Career.Development += result;
        }
        public static void AutoAssignLeader(this City city)
        {
            // The king leads any city he is in. Otherwise a leader who is still present keeps the
            // post, and only a missing or departed leader is replaced by the general with the
            // highest MilitaryScore. An empty city, or one with no kingdom, gets LeaderId 0.
            var generals = city.GetGenerals();
            var kingdom = city.GetKingdom();
            if (generals.Length > 0 && kingdom != null)
            {
                var king = kingdom.GetKing();
                if (generals.Contains(king))
                    city.LeaderId = king.Id;
                else if (city.LeaderId == 0 || !city.GetGenerals().Contains(city.GetLeader()))
                    city.LeaderId = generals.OrderByDescending(g => g.MilitaryScore).First().Id;
            }
            else
                city.LeaderId = 0;
        }
        public static void AssignLeader(this City city, General genral, bool force = false)
        {
            // Does nothing if the general already leads. A king who leads the city is displaced
            // only when force is true.
            if (city.LeaderId != genral.Id)
            {
                var kingdom = city.GetKingdom();
                var oldCity = genral.GetCity();
                if (city.LeaderId != kingdom.KingGeneralId || force)
                {
                    city.LeaderId = genral.Id;
                    // Setting CityId moves the general into the city. If he led his previous city,
                    // that city picks a new leader so it does not keep pointing at him.
                    genral.CityId = city.Id;
                    if (oldCity != null && oldCity != city && oldCity.LeaderId == genral.Id)
                        oldCity.AutoAssignLeader();
                }
            }
        }
        /// <summary>
        /// Recruit if there are any redif city can construct.
        /// </summary>
        /// <param name="army"></param>
        /// <returns></returns>
        public static int RecruitArmy(this City city, int army)
        {
            // The population cost is twice the army, rounded down to a multiple of 100: 1234
            // soldiers give 2468/100*100 = 2400.
            var fee = CoreMethod.City_RecruitFee(army);
            var cost = army * 2 / 100 * 100;
            // Skills may change army, fee and cost by reference before anything is applied, so the
            // updates below use the adjusted values.
            SkillLogic.AppleCityRecruitArmy(city, ref army, ref fee, ref cost);
            city.Redif += army;
            city.Gold -= fee;
            // Population is drained only above general difficulty, only in a non-neutral city of a
            // non-AI kingdom, and is clamped to 0..99999.
            if (GameDifficulty.HigherThanGeneral && city.KingdomId != KingdomId.Neutral && !city.GetKingdom().IsAI())
                city.Population = GameMath.Clamp(city.Population - cost, 0, 99999);
            // Returns the fee paid; Attorney reads a positive fee as a successful recruit.
            return fee;
        }

        /// <summary>
        /// Wraps the single general in an array so that both paths share MoveGenerals.
        /// </summary>
        public static void MoveGeneral(this City source, City target, General general)
        {
            MoveGenerals(source, target, new[] { general });
        }
        public static void MoveGenerals(this City source, City target, General[] generals)
        {
            // Moving to the same city, or moving no generals, does nothing. A neutral target is
            // claimed by the source's kingdom before the generals arrive.
            if (source == target || generals.Length == 0)
                return;
            //Update kingdom.
            if (target.KingdomId == KingdomId.Neutral)
                target.KingdomId = source.KingdomId;
            //Update generals.
            foreach (var g in generals)
                g.MoveToCity(target);
            //Update source
            source.TryEmpty();//I don't use auto assign cause leader may not move now or later.
            // TryEmpty has just run, so the source may now be neutral. A new source leader is
            // chosen only if the current leader left; the target then recomputes its leader with
            // the new arrivals.
            if (generals.Contains(source.GetLeader()))
                source.AutoAssignLeader();
            //Update target
            target.AutoAssignLeader();
        }
        /// <summary>
        /// The target passes to the source's kingdom with the corps leader in charge. The corps'
        /// food and gold are added, and each corps general is rehomed through CityId.
        /// </summary>
        public static void CaptureCity(this City source, City target, BattleCorps corps)
        {
            //Update target
            target.KingdomId = source.KingdomId;
            target.LeaderId = corps.Leader.General.Data.Id;
            //Update resource
            target.Food += corps.Food;
            target.Gold += corps.Gold;
            foreach (var g in corps.Generals)
                g.Data.CityId = target.Id;
            // Generals are projected to their data records so Contains can compare them with the
            // source leader. A source left with no generals turns neutral; otherwise a leader who
            // left with the corps is replaced.
            var generals = corps.Generals.Select(g => g.Data);
            //Update source
            if (source.GetGenerals().Length == 0)
                source.KingdomId = KingdomId.Neutral;
            else if (generals.Contains(source.GetLeader()))
                source.AutoAssignLeader();
        }
        /// <summary>
        /// Gain a general. Mark is New. Lower level.
        /// </summary>
        /// <param name="general"></param>
        public static void GainGeneral(this City source, General general)
        {
            // Sets the city and Employed status. Above marshal difficulty, DownLevel also removes
            // 3 levels.
            general.CityId = source.Id;
            general.Status = GeneralStatus.Employed;
            if (GameDifficulty.HigherThanMarshal)
                GeneralLogic.DownLevel(general, 3);
        }
        /// <summary>
        /// When capture general. Set status. General become New. Down Loyal. 
        /// </summary>
        /// <param name="general"></param>
        public static void CaptureGeneral(this City source, General general)
        {
            // GainGeneral runs first, so a captured general is employed and possibly down-levelled
            // before loyalty drops. A ghost is then reset to the maximum level after any level
            // loss.
            source.GainGeneral(general);
            GeneralLogic.DownLoyal(general);
            if (general.Form == GeneralForm.Ghost)
                general.Reset(GameParams.GENERAL_MAX_LEVEL);
        }
        public static void MoveResource(this City source, City target, CityResource resource)
        {
            // Subtracts from the source before adding to the target; the amounts are moved
            // unchanged.
            source.RemoveResource(resource);
            target.AddResource(resource);
        }
        /// <summary>
        /// Reward the general.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="general"></param>
        /// <param name="resource"></param>
        public static int RewardGeneral(this City source, General general, CityResource resource)
        {
            // The king's reaction to the reward decides the outcome: a non-negative gain raises
            // loyalty, and a negative one dismisses the general.
            var kingdom = source.GetKingdom();
            var king = kingdom.GetKing();
            var loyalGain = king.General_AddLoyal(resource);
            var topLoyal = general.General_TopLoyal(king);
            // The reward is spent in both branches, even when the general is dismissed.
            source.RemoveResource(resource);
            if (loyalGain >= 0)
            {
                // Relationship rises by gain/10 + 1 before it is read back, so a gain of 25 adds
                // 3.
                general.AddRelationshipWithKingdom(kingdom, loyalGain / 10 + 1);
                int relation = general.GetRelationshipWithKingdom(kingdom);//Need Relationship
                int maxGain = GameMath.Clamp(topLoyal - general.Loyal, 0, 99999);
                // Twice the relationship is added, and the result is clamped to the room left
                // under top loyalty. With gain 25, relation 10, Loyal 70 and top 100, min(45, 30)
                // gives 30.
                loyalGain = GameMath.Clamp(loyalGain + relation * 2, 0, maxGain);//If relation's too low, there is no loyal up even you reward a lot.
                general.Loyal += loyalGain;
            }
            else
            {
                // On dismissal the general roams, the city replaces him if he led it, the city may
                // turn neutral, and the relationship drops by 6. The negative gain is returned.
                GeneralLogic.Dismiss(general);
                GeneralLogic.RoamCity(general);
                if (source.LeaderId == general.Id)
                    source.AutoAssignLeader();
                source.TryEmpty();
                general.AddRelationshipWithKingdom(kingdom, -6);
            }
            return loyalGain;
        }
        public static void ExileGeneral(this City source, General general)
        {
            // Calls RewardGeneral with an empty CityResource, so the outcome depends on what
            // General_AddLoyal returns for zero resources.
            source.RewardGeneral(general, new CityResource());
        }
        public static void ExcuteGeneral(this City source, General general)
        {
            // Uses the same cleanup order as a dismissal in RewardGeneral, but the general dies
            // and the relationship falls by 10.
            GeneralLogic.Die(general);
            GeneralLogic.RoamCity(general);
            if (source.LeaderId == general.Id)
                source.AutoAssignLeader();
            source.TryEmpty();
            general.AddRelationshipWithKingdom(source.GetKingdom(), -10);
        }
        /// <summary>
        /// City leader give people rule.
        /// People are gold and food unit in game.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static int GivePeople(this City source, CityResource resource)
        {
            // The leader's City_AddRule turns the spent resources into rule points. Skills may
            // adjust that result before the resources are removed.
            var leader = source.GetLeader();
            var result = leader.City_AddRule(resource);
            SkillLogic.ApplyCityGivePeople(leader, resource, ref result);
            source.RemoveResource(resource);
            source.Rule += result;
            // The king gains result/20 morality, and the leader gains the same only when he is not
            // the king, so a king who leads is not credited twice. A result of 30 gives 1.5 each.
            var king = source.GetKingdom().GetKing();
            king.General_AddMorality(result / 20f);
            if (king != leader)
                leader.General_AddMorality(result / 20f);
            return result;
        }
        /// <summary>
        /// Sell food.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="food"></param>
        public static int SellFood(this City source, int food)
        {
            // The price is per 100 food in integer math: 500 food at price 80 gives 400 gold, and
            // any remainder is dropped.
            var gold = food * source.FoodSellPrice / 100;
            source.Food -= food;
            source.Gold += gold;
            return gold;
        }
        public static int BuyFood(this City source, int gold)
        {
            // Mirrors SellFood: 300 gold at FoodBuyPrice 150 buys 450 food.
            var food = gold * source.FoodBuyPrice / 100;
            source.Food += food;
            source.Gold -= gold;
            return food;
        }
        public static int SellTreasure(this City source, int treasure)
        {
            // Each treasure converts to gold at a fixed rate.
            var gold = treasure * 7878;
            source.Treasure -= treasure;
            source.Gold += gold;
            return gold;
        }
        public static Resource Search(this City source, General operater)
        {
            // Only CityResource finds are added to the city; other Resource kinds are returned for
            // the caller to handle.
            var result = source.City_Search(operater);
            if (result != null && result is CityResource)
                source.AddResource(result as CityResource);
            return result;
        }
        public static void TryEmpty(this City city)
        {
            // A city with no generals loses its kingdom and leader. Any neutral city, whether
            // emptied here or already neutral, has its leader cleared and every general still in
            // it marked Dismissed.
            if (city.GetGenerals().Length == 0)
            {
                city.KingdomId = KingdomId.Neutral;
                city.LeaderId = 0;
            }
            if (city.KingdomId == KingdomId.Neutral)//Captured as blank land will no kingdom.Should be none.
            {
                city.LeaderId = 0;
                foreach (var g in city.GetGenerals())
                    g.Status = GeneralStatus.Dismissed;
            }
        }
        public static void FullFill(this City city)
        {
            // Sets gold and food to the cap; treasure is left unchanged.
            city.Gold = city.Food = GameParams.CITY_MAX_RESOURCE;
        }
        public static void FullDevelop(this City city)
        {
            // Rule and AntiDisaster are set to 99, while farm, commerce and population use their
            // parameter caps.
            city.Rule = city.AntiDisaster = 99;
            city.Farm = city.Commerce = GameParams.CITY_MAX_DEVELOPMENT;
            city.Population = GameParams.CITY_MAX_POPULATION;
        }
        public static void Attorney(this City city)
        {
            // Spends the player's remaining commands in this city. Each pass tries actions in
            // priority order (cure, recruit, study, then the development queue) and compares with
            // oldCmd to see whether a command has already been spent.
            var play = GameData.CurrentPlay;
            var attorney = play.Attornery;
            var generals = city.GetGenerals();
            // The development counts are copied into locals, so the attorney settings are not used
            // up.
            var farmCmd = attorney.FarmCommand;
            var commerceCmd = attorney.CommerialCommand;
            var devCmd = attorney.DevelopmentCommand;
            var antiDisasterCmd = attorney.AntiDisasterCommand;
            // Falls back to the city leader when no general has the configured operator id.
            var operater = GameData.GetGeneralById(attorney.OperatorId) ?? city.GetLeader();
            while (play.CommandCount > 0)
            {
                var oldCmd = play.CommandCount;
                if (attorney.AutoCure)
                {
                    // Cures the general with the highest ForceScore among those below full
                    // stamina.
                    var general = generals.Where(g => g.CurrentStamina < g.Stamina).OrderByDescending(g => g.ForceScore).FirstOrDefault();
                    if (general != null)
                        if (general.Cure(true) > 0)
                            play.CommandCount--;
                }
                if (attorney.AutoRecruit && oldCmd == play.CommandCount)
                {
                    var needArmy = city.City_NeedArmy();
                    if (needArmy > 0)
                    {
                        // Recruits the smaller of what the city can raise and what it needs. The
                        // new redif goes first to the strongest under-strength generals, each
                        // filled up to the maximum army, until redif runs out.
                        var army = GameMath.Min(city.City_CanRecruitArmy(0), needArmy);
                        if (city.RecruitArmy(army) > 0)
                        {
                            foreach (var g in generals.Where(g => g.Army < GameParams.GENERAL_MAX_ARMY).OrderByDescending(g => g.ForceScore))
                            {
                                var hunger = GameMath.Min(GameParams.GENERAL_MAX_ARMY - g.Army, city.Redif);
                                g.Army += hunger;
                                city.Redif -= hunger;
                                if (city.Redif <= 0)
                                    break;
                            }
                            play.CommandCount--;
                        }
                    }
                }
                if (attorney.AutoStudy && oldCmd == play.CommandCount)
                {
                    // Study picks the highest-Force general whose intelligence is below the study
                    // threshold.
                    var general = generals.Where(g => g.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE).OrderByDescending(g => g.Force).FirstOrDefault();
                    if (general != null)
                        if (general.Study(true) > 0)
                            play.CommandCount--;
                }
                if (oldCmd == play.CommandCount)
                {
                    // Only one development type runs per pass, in the order farm, commerce,
                    // population, anti-disaster. Its counter drops even when the attempt fails, so
                    // a failing type cannot repeat forever.
                    if (farmCmd > 0)
                    {
                        var fee = operater.City_DevelopmentFee();
                        if (city.DevelopFarm(operater, fee) > 0)
                            play.CommandCount--;
                        farmCmd--;
                    }
                    else if (commerceCmd > 0)
                    {
                        var fee = operater.City_DevelopmentFee();
                        if (city.DevelopCommerce(operater, fee) > 0)
                            play.CommandCount--;
                        commerceCmd--;
                    }
                    else if (devCmd > 0)
                    {
                        var fee = operater.City_DevelopmentFee();
                        if (city.AddPopulation(operater, fee) > 0)
                            play.CommandCount--;
                        devCmd--;
                    }
                    else if (antiDisasterCmd > 0)
                    {
                        var fee = operater.City_DevelopmentFee();
                        if (city.DevelopAntiDisaster(operater, fee) > 0)
                            play.CommandCount--;
                        antiDisasterCmd--;
                    }
                }
                // If no command was spent yet, the general with the best Morality plus
                // Intelligence searches. This step always decrements, so each pass spends a
                // command and the loop ends. First needs at least one general in the city.
                if (oldCmd == play.CommandCount)
                {
                    var searcher = generals.OrderByDescending(g => g.Morality + g.Intelligence).First();
                    var found = city.City_Search(searcher);
                    if (found is GeneralResource)
                    {
                        var generalResource = found as GeneralResource;
                        // A found general is recruited for the found fee, and found city resources
                        // go straight into the city.
                        city.RecruitGeneral(generalResource.General, generalResource.RecruitmentFee);
                    }
                    else if (found is CityResource)
                        city.AddResource(found as CityResource);
                    play.CommandCount--;
                }
            }
        }
        public static GameOrder[] GetSubOrdersByCity(this City city, GameOrder parent)
        {
            // Starts from all child orders of the parent and removes, by fixed order id, each one
            // whose market the city lacks.
            var suborders = GameData.GetAllOrders().Where(p => p.ParentID == parent.Id).ToList();

            if (!city.HasMarket(CityMarket.WeaponHouse))//过滤兵器铺
                suborders.RemoveAll(order => order.Id == 21);

            if (!city.HasMarket(CityMarket.School))//过滤私塾
                suborders.RemoveAll(order => order.Id == 18);

            if (!city.HasMarket(CityMarket.Hospital))//过滤医馆
                suborders.RemoveAll(order => order.Id == 19);

            if (!city.HasMarket(CityMarket.Market))//过滤集市
                suborders.RemoveAll(order => order.Id == 20);

            // The order with id 38 is kept only when the current adventure is set in this city.
            if (Adventure.Current == null || Adventure.Current.AdventureCity != city)
                suborders.RemoveAll(order => order.Id == 38);

            return suborders.ToArray();
        }

        public static void CityStartYear(GamePlay play, List<GameEvent> events)
        {
            // Clears every city's event list at the start of each year.
            var cities = GameData.GetAllCities();
            foreach (var c in cities)
                c.CityEvents.Clear();
        }
        /// <summary>
        /// Every month do the cost of the general's salary and the army's provision.
        /// </summary>
        public static void CityEveryMonth(GamePlay play, List<GameEvent> events)
        {
            // Upkeep is skipped below king difficulty and applies only to cities of the player
            // kingdom.
            if (GameDifficulty.LowerThanKing)
                return;
            var shortOfSalary = new List<General>();
            var relatedCities = new List<City>();
            var corruptCities = new List<City>();
            int armyLost;
            foreach (var city in GameData.CurrentPlay.PlayerKingdom.GetCities())//Only player kingdom.
            {
                // Generals are paid in descending Score, so when gold runs short the higher-scored
                // are paid and the lower ones lose loyalty.
                foreach (var general in city.GetGenerals().OrderByDescending(g=>g.Score))
                {
                    //Calc general's salary.
                    if (!general.IsKing)//Only not king.
                    {
                        var salary = general.General_Salary();
                        if (city.Gold >= salary)
                            city.Gold -= salary;
                        else//Not enough gold.
                        {
                            // An unpaid general loses loyalty by General_DownLoyalNoSalary. He and
                            // his city are recorded once each for the event.
                            general.Loyal -= general.General_DownLoyalNoSalary();
                            if (!shortOfSalary.Contains(general))
                                shortOfSalary.Add(general);
                            if (!relatedCities.Contains(city))
                                relatedCities.Add(city);
                        }
                    }

                    //Calc food provision.
                    var provision = CoreMethod.City_ArmyFoodProvision(general.Army, city.Food, out armyLost);
                    // City_ArmyFoodProvision returns the food eaten and reports, through armyLost,
                    // soldiers who are removed from the general's army; the city is then noted for
                    // the food event.
                    city.Food -= provision;
                    if (armyLost > 0)
                    {
                        general.Army -= armyLost;
                        if (!corruptCities.Contains(city))
                            corruptCities.Add(city);
                    }
                }
                //Calc redif food provision.
                var cost = CoreMethod.City_ArmyFoodProvision(city.Redif, city.Food, out armyLost);
                // Reserve troops are fed after all the generals, from whatever food is left.
                city.Food -= cost;
                if (armyLost > 0)
                {
                    city.Redif -= armyLost;
                    if (!corruptCities.Contains(city))
                        corruptCities.Add(city);
                }
            }
            // At most one event of each kind is added per month, covering every recorded city and
            // general.
            if (shortOfSalary.Count > 0)
                events.Add(new GameEvent(GameEventType.NotEnoughSalary, "武将俸禄不足")
                {
                    ShowImage = true,
                    PlaySound = true,
                    RelatedCities = relatedCities.ToArray(),
                    Description = string.Format("多城无金发放俸禄 {0} 等{1}名武将表示不满!", UIHelper.Warning(string.Join(",", shortOfSalary.Select(g => g.Name).ToArray())), shortOfSalary.Count),
                });
            if (corruptCities.Count > 0)
                events.Add(new GameEvent(GameEventType.NoEnoughFood, "城市军粮不足")
                {
                    ShowImage = true,
                    PlaySound = true,
                    RelatedCities = corruptCities.ToArray(),
                    Description = UIHelper.Warning("多城无粮维系军队口粮,部分士兵逃离!"),
                });
        }
    }
}
