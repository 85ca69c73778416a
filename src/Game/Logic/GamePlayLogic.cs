/*
 * Drives the monthly game loop over a GamePlay. The static constructor subscribes handlers to two
 * events: YearStart, which StartMonth raises only in month 1, and EveryMonth, which it raises
 * every month. All handlers append to one shared list, which StartMonth returns as an array.
 * NextMonth only advances the calendar and raises nothing. NewGame sets up the player's kingdom
 * and applies difficulty changes, and CheckAndAdapt repairs city leadership and removes kingdoms
 * that have no cities.
 */
using Game.Data;
using GameFramework;
using System.Collections.Generic;
using System.Linq;

namespace Game.Logic
{
    /// <summary>
    /// 游戏逻辑
    /// </summary>
    public static class GamePlayLogic
    {
        /// <summary>
        /// Handlers receive the play and a shared list to which they append the events they
        /// produce.
        /// </summary>
        public delegate void MainInterface(GamePlay play, List<GameEvent> events);
        public static event MainInterface YearStart;
        public static event MainInterface EveryMonth;

        /// <summary>
        /// A multicast event runs its handlers in subscription order, so for example StartGenerals
        /// runs before CityLogic.CityEveryMonth each month.
        /// </summary>
        static GamePlayLogic()
        {
            YearStart += GamePlayStartYear;
            YearStart += CityLogic.CityStartYear;

            EveryMonth += StartGenerals;
            EveryMonth += HandleDiplomacy;
            EveryMonth += SkillLogic.ApplySkillMonthly;
            EveryMonth += GameEventLogic.GetMonthEvents;
            EveryMonth += CityLogic.CityEveryMonth;
            EveryMonth += GameTaskLogic.UpdateTasks;
            EveryMonth += EquipmentLogic.GenerateMysticalEquipmentEvent;
            EveryMonth += SpecialGeneralLogic.ApplyMonthly;
            EveryMonth += SpecialEventLogic.HandleSpecialEvens;
        }

        private static void GamePlayStartYear(GamePlay play, List<GameEvent> events)
        {
            // The default is two adventures per year; above Marshal difficulty it is 1, plus 1
            // when GameMath.Rate(RateBigToSmall * 25, 100) returns true.
            play.AdventurePossibleCountInYear = 2;
            if (GameDifficulty.HigherThanMarshal)
            {
                play.AdventurePossibleCountInYear = (byte)(1 + (GameMath.Rate(GameDifficulty.RateBigToSmall * 25, 100) ? 1 : 0));
            }
        }

        public static GamePlay StartPlay(GameScenario scenario, Difficulty difficulty)
        {
            return new GamePlay()
            {
                ScenarioId = scenario.Id,
                ScenarioName = scenario.Name,
                StartYear = scenario.StartYear,
                Year = scenario.StartYear,
                Difficulty = difficulty,
            };
        }

        public static GameEvent[] StartMonth(this GamePlay play)
        {
            List<GameEvent> events = new List<GameEvent>();
            // In January the year-start handlers run before any monthly handler, so the yearly
            // resets are already in place when monthly logic runs.
            if (play.Month == 1 && YearStart != null)
            {
                YearStart(play, events);
            }
            // Cleared before the monthly handlers, so the list only tracks attacks made during the
            // current month.
            play.CurrentMonthAttackCityIDs.Clear();
            if (EveryMonth != null)
            {
                EveryMonth(play, events);
            }
            return events.ToArray();
        }

        public static void NextMonth(this GamePlay play)
        {
            // Month 12 becomes 13, which wraps to month 1 and increments the year.
            play.Month++;
            if (play.Month > 12)
            {
                play.Month = 1;
                play.Year++;
            }
        }

        public static Season GetSeason(this GamePlay play)
        {
            // Months 12, 1 and 2, and any value outside 1–12, fall through to Winter.
            Season season = Season.Winter;
            if (play.Month >= 3 && play.Month <= 5)
            {
                season = Season.Spring;
            }
            else if (play.Month >= 6 && play.Month <= 8)
            {
                season = Season.Summer;
            }
            else if (play.Month >= 9 && play.Month <= 11)
            {
                season = Season.Fall;
            }
            return season;
        }

        /// <summary>
        /// Generals still NotStart, or Started but not yet placed, are processed once the year
        /// reaches their StartYear; a Started general is tried again every month until its status
        /// changes.
        /// </summary>
        private static void StartGenerals(GamePlay play, List<GameEvent> events)
        {
            foreach (var general in GameData.GetActiveGenerals())
            {
                if (general.Status == GeneralStatus.NotStart || general.Status == GeneralStatus.Started)
                {
                    if (play.Year >= general.StartYear)
                    {
                        // Special initialization happens only on the first month the general is
                        // processed.
                        if (general.Status == GeneralStatus.NotStart)
                        {
                            SpecialGeneralLogic.Initialize(general);
                        }
                        switch (general.StartMothod)
                        {
                            case GeneralStartMethod.Folllow:
                                General target = GameData.GetGeneralById(general.StartRelatedId);
                                // The employment event is added only if Follow left the general
                                // Employed; otherwise the general keeps whatever status Follow
                                // set.
                                GeneralLogic.Follow(general, target);
                                City targetCity = target.GetCity();
                                if (general.Status == GeneralStatus.Employed)
                                {
                                    events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
                                    {
                                        Reporter = general,
                                        RelatedCities = new[] { targetCity },
                                        Description = string.IsNullOrEmpty(general.Comment) ? string.Format("{0}愿追随{1},成为{2}的一员", general.Name.Success(), target.Name.Warning(), targetCity.GetKingdom().Name.Warning()) : general.Comment.Success(),
                                    });
                                }
                                break;
                            case GeneralStartMethod.Join:
                                Kingdom targetKingdom = GameData.GetKingdomById(general.StartRelatedId);
                                // An extinct target kingdom dismisses the general. An AI kingdom
                                // takes the general through its king. A non-AI kingdom only marks
                                // the general Started, so the general waits.
                                if (targetKingdom.Status == KingdomStatus.Extinct)
                                {
                                    general.Status = GeneralStatus.Dismissed;
                                }
                                else if (KingdomLogic.IsAI(targetKingdom))
                                {
                                    GeneralLogic.Follow(general, targetKingdom.GetKing());
                                    if (general.Status == GeneralStatus.Employed)
                                    {
                                        events.Add(new GameEvent(GameEventType.Employment, "武将投靠")
                                        {
                                            Reporter = general,
                                            Description = string.Format("{0}投靠{1}助其成就霸业!", general.Name.Success(), targetKingdom.Name.Warning()),
                                        });
                                    }
                                }
                                else
                                {
                                    general.Status = GeneralStatus.Started;
                                }
                                break;
                            case GeneralStartMethod.Persuade:
                                General persuader = GameData.GetGeneralById(general.StartRelatedId);
                                // A dead persuader dismisses the general. The general then joins
                                // only if the persuader is employed by an AI kingdom; otherwise
                                // the general stays Started.
                                if (persuader.Status == GeneralStatus.Dead)
                                {
                                    general.Status = GeneralStatus.Dismissed;
                                }
                                else
                                {
                                    general.Status = GeneralStatus.Started;
                                }
                                if (persuader.Status == GeneralStatus.Employed && KingdomLogic.IsAI(persuader.GetKingdom()))
                                {
                                    GeneralLogic.Follow(general, persuader);
                                    if (general.Status == GeneralStatus.Employed)
                                    {
                                        events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
                                        {
                                            Reporter = general,
                                            Description = string.Format("{0}感念{1}知遇之恩,加入{2}", general.Name.Success(), persuader.Name.Warning(), persuader.GetKingdom().Name.Warning()),
                                        });
                                    }
                                }
                                break;
                            case GeneralStartMethod.Special:
                                // Special and BattleField generals act only on the month they
                                // first start; afterwards they are Started and these branches do
                                // nothing.
                                if (general.Status == GeneralStatus.NotStart)
                                {
                                    // A random city is chosen from all cities, whoever owns it.
                                    var city = GameMath.RandomItem(GameData.GetAllCities());
                                    GeneralLogic.MoveToCity(general, city);
                                    general.Status = GeneralStatus.Started;
                                    string comment = string.Format("传闻有神秘武将出没在{0}附近,在寻求乱世中的明君!", city.Name.Warning());
                                    events.Add(new GameEvent(GameEventType.MysticalGeneral, "神秘武将")
                                    {
                                        Description = comment,
                                    });
                                }
                                break;
                            case GeneralStartMethod.BattleField:
                                if (general.Status == GeneralStatus.NotStart)
                                {
                                    general.Status = GeneralStatus.Started;
                                    var sexComment = (general.Sex.GetDescription() + "豪杰").Success();
                                    var startComment = string.Format("传言在战场山林之中出现了神秘的{0}|具有经天纬地之才，只有{1}才能寻觅他的踪迹!", sexComment, "明君".Warning());
                                    events.Add(new GameEvent(GameEventType.BattleHero, "战场英雄")
                                    {
                                        Description = startComment,
                                    });
                                    // The search task ends at CurrentYearMonth + 3, and its reward
                                    // is gaining this general.
                                    var task = new GameTask("寻觅" + sexComment + "!", TaskType.SearchGeneral, play.CurrentYearMonth)
                                    {
                                        EndTime = play.CurrentYearMonth + 3,
                                        RelatedCityId = CityId.None,
                                        RelatedGeneralId = general.Id,
                                        Reward = TaskReward.GainGeneral,
                                        StartComment = startComment,
                                        SuccessComment = string.Format("吾愿与将军一起出生入死，拯救天下苍生！"),
                                        FailComment = string.Format("{0}已然离去，消失在茫茫山林之中！", sexComment)
                                    };
                                    play.Tasks.Add(task);
                                }
                                break;
                            case GeneralStartMethod.Any:
                                // Any only marks the general Started, without placing them or
                                // raising an event.
                                general.Status = GeneralStatus.Started;
                                break;
                        }
                    }
                }
            }
        }

        private static void HandleDiplomacy(GamePlay play, List<GameEvent> events)
        {
            foreach (var kingdom in GameData.GetAllKingdoms())
            {
                foreach (var diplomacy in kingdom.Diplomacies)
                {
                    // Every diplomacy countdown drops by one each month, and the filter then
                    // removes those that reach zero, so an entry with LeftMonths 1 expires this
                    // month.
                    diplomacy.LeftMonths--;
                }
                kingdom.Diplomacies = kingdom.Diplomacies.Where(d => d.LeftMonths > 0).ToList();
            }
        }

        /// <summary>
        /// The order matters: cities are emptied first, then leaders are reassigned for the
        /// resulting ownership, and only then are kingdoms left without cities made extinct.
        /// </summary>
        public static void CheckAndAdapt(this GamePlay play)
        {
            foreach (var city in GameData.GetAllCities())
            {
                CityLogic.TryEmpty(city);
            }
            foreach (var city in GameData.GetAllCities())
            {
                General leader = city.GetLeader();
                Kingdom kingdom = city.GetKingdom();
                // A leader is reassigned if the current one is stationed in another city, or if an
                // owned city has no leader at all.
                if ((leader != null && leader.CityId != city.Id) || (kingdom != null && leader == null))
                {
                    CityLogic.AutoAssignLeader(city);
                }
            }
            foreach (var kingdom in GameData.GetAllActiveKingdoms())
            {
                if (kingdom.GetCities().Length == 0)
                {
                    // Extinction is recorded with no conquering kingdom.
                    KingdomLogic.ExtinctBy(kingdom, null);
                }
            }
        }

        public static void NewGame(this GamePlay play, Kingdom playerKingdom)
        {
            // A null kingdom means the player starts with the customized kingdom instead.
            if (playerKingdom != null)
            {
                play.PlayerKingdom = playerKingdom;
            }
            else
            {
                StartWithCustomKingdom(play);
            }

            // Ambition is set after either path, so both preset and custom kingdoms get the player
            // value.
            play.PlayerKingdom.Ambitious = GameParams.KINGDOM_PLAYER_AMBITIOUS;

            //根据难度调整游戏数据
            AdjustGamePlayByDifficulty();
        }

        public static void StartWithCustomKingdom(this GamePlay play)
        {
            // The customized king is added to the play only when flagged as custom, before the
            // kingdom is created around him.
            if (CustomKingdomLogic.CustomizedKing.IsCustom)
            {
                play.AddGeneral(CustomKingdomLogic.CustomizedKing);
            }
            play.PlayerKingdom = Core.CoreMethod.Kingdom_Create(CustomKingdomLogic.CustomizedKing, CustomKingdomLogic.MainCity);
            // Each assistant is reset to the maximum level, employed, and placed in the main city
            // with the maximum army.
            foreach (var assistant in CustomKingdomLogic.AssitantGenerals)
            {
                assistant.Reset(GameParams.GENERAL_MAX_LEVEL);
                assistant.Status = GeneralStatus.Employed;
                assistant.CityId = CustomKingdomLogic.MainCity.Id;
                assistant.Army = GameParams.GENERAL_MAX_ARMY;
            }
        }

        private static void AdjustGamePlayByDifficulty()
        {
            //将相级别难度,在野城池资金,粮食清零
            if (GameDifficulty.HigherThanGeneral)
            {
                // Only above General difficulty: neutral cities lose all gold and food.
                foreach (var city in GameData.GetAllCities().Where(c => c.KingdomId == KingdomId.Neutral))
                {
                    city.Gold = 0;
                    city.Food = 0;
                }
                foreach (var general in GameData.GetActiveGenerals().Where(g => g.IsSuper))
                {
                    // Super generals below 80 loyalty are raised to GameMath.Rand(80, 90); those
                    // already at 80 or above keep their value.
                    if (general.Loyal < 80)
                    {
                        general.Loyal = GameMath.Rand(80, 90);
                    }
                }
            }
        }
    }
}
