/*
 * Creates each month's game events and applies their effects to cities. GetMonthEvents adds
 * harvest events in months 4 and 10 and, once more than six months have passed, a seasonal
 * disaster and a riot event built from separate per-city rolls. It also records each event type in
 * the hit cities' CityEvents. Perform later reads those records, so on the harder difficulty,
 * harvest gains shrink for cities that had riots or disasters. GetBattleResultEvent turns a
 * decided battle into a news event.
 */
using Game.Core;
using Game.Data;
using System.Linq;
using System.Collections.Generic;

namespace Game.Logic
{
    public static class GameEventLogic
    {       
        /// <summary>
        /// Appends to events rather than replacing them; the disaster and riot checks can both fire
        /// in the same month.
        /// </summary>
        public static void GetMonthEvents(GamePlay play, List<GameEvent> events)
        {
            if (play.Month == 4)
            {
                GameEvent e = new GameEvent(GameEventType.GainGold, "4月收金");
                e.Description = "全国各地开始征收税金";
                events.Add(e);
            }
            if (play.Month == 10)
            {
                GameEvent e = new GameEvent(GameEventType.GainFood, "10月收米");
                e.Description = "全国各地开始收获粮食";
                events.Add(e);
            }
            if (play.PassMonth > 6)
            {
                GameEvent e = null;
                // The season picks one disaster type for the whole country.
                switch (GamePlayLogic.GetSeason(play))
                {
                    case Season.Spring:
                        e = new GameEvent(GameEventType.Flood, "洪灾");
                        break;
                    case Season.Summer:
                        e = new GameEvent(GameEventType.Drought, "旱灾");
                        break;
                    case Season.Fall:
                        e = new GameEvent(GameEventType.Locust, "蝗灾");
                        break;
                    case Season.Winter:
                        e = new GameEvent(GameEventType.Snow, "雪灾");
                        break;
                }
                List<City> cities = new List<City>();
                // Each city rolls separately, so any number of cities may be hit; when none is, no
                // event is added.
                foreach (var c in GameData.GetAllCities())
                {
                    if (CoreMethod.Event_OccurDisaster())
                        cities.Add(c);
                }
                if (cities.Count > 0)
                {
                    e.RelatedCities = cities.ToArray();
                    e.Description = string.Format("全国各地发生{0},波及城市:{1}", e.Name.Danger(), string.Join(",", cities.Select(c => c.Name).ToArray()).Warning());
                    events.Add(e);
                    // These records feed the harder-difficulty divisors in Perform.
                    foreach (var c in cities) c.CityEvents.Add(e.Type);
                }
            }
            if (play.PassMonth > 6)
            {
                List<City> cities = new List<City>();
                foreach (var c in GameData.GetAllCities())
                {
                    if (CoreMethod.Event_OccurRiot(c))
                        cities.Add(c);
                }
                if (cities.Count > 0)
                {
                    GameEvent e = new GameEvent(GameEventType.Riot, "居民暴动");
                    e.RelatedCities = cities.ToArray();
                    e.Description = string.Format("全国各地城市发生{0},波及城市:{1}", e.Name.Danger(), string.Join(",", cities.Select(c => c.Name).ToArray()).Warning());
                    events.Add(e);
                    foreach (var c in cities) c.CityEvents.Add(e.Type);
                }
            }
        }
        /// <summary>
        /// Returns null unless WinSide is Attack or Defence; the description names both kingdoms
        /// and the target city.
        /// </summary>
        public static GameEvent GetBattleResultEvent(this Battle battle)
        {
            GameEvent result = null;
            if (battle.WinSide == BattleSide.Attack)
            {
                result = new GameEvent(GameEventType.AttackSuccess, "成功占领他方城市");
                result.RelatedBattle = battle;
                result.Description = string.Format("{0}在与{1}的{2}战役中获胜!",
                    battle.SourceKingdom.Name.Success(), battle.TargetKingdom.Name.Warning(), battle.TargetCity.Name.Warning());
            }
            else if (battle.WinSide == BattleSide.Defence)
            {
                result = new GameEvent(GameEventType.AttackFail, "进攻他方城市失败");
                result.RelatedBattle = battle;
                result.Description = string.Format("{0}在与{1}的{2}战役中败北!",
                    battle.SourceKingdom.Name.Danger(), battle.TargetKingdom.Name.Warning(), battle.TargetCity.Name.Warning());

            }
            return result;
        }
        /// <summary>
        /// The harvest events touch every city; disasters and riots touch only the event's
        /// RelatedCities.
        /// </summary>
        public static void Perform(this GameEvent e)
        {
            var all = GameData.GetAllCities();
            switch (e.Type)
            {
                case GameEventType.GainGold:
                    foreach (var c in all)
                    {
                        int gain = CoreMethod.Event_GainGold(c);
                        if (GameDifficulty.HigherThanMarshal)
                        {
                            int total = c.CityEvents.Count(eve => eve == GameEventType.Riot);
                            // Integer division by the riot count plus one: a gain of 300 with two
                            // riots recorded becomes 100.
                            gain /= total + 1;
                        }
                        c.Gold += gain;
                    }
                    break;
                case GameEventType.GainFood:
                    foreach (var c in all)
                    {
                        int gain = CoreMethod.Event_GainFood(c);
                        if (GameDifficulty.HigherThanMarshal)
                        {
                            // Counts the records whose value lies between Flood and Snow in the
                            // enum's order.
                            int total = c.CityEvents.Count(eve => eve >= GameEventType.Flood && eve <= GameEventType.Snow);
                            gain /= total + 1;
                        }
                        c.Food += gain;
                    }
                    break;
                case GameEventType.Flood:
                case GameEventType.Drought:
                case GameEventType.Locust:
                case GameEventType.Snow:
                    foreach (var c in e.RelatedCities)
                    {
                        float lossRate = CoreMethod.Event_DisasterLossRate(c);
                        // Each stat loses lossRate of itself, truncated toward zero; with lossRate =
                        // 0.2, Commerce 155 loses 31.
                        c.Commerce -= (int)(c.Commerce * lossRate);
                        c.Farm -= (int)(c.Farm * lossRate);
                        c.Population -= (int)(c.Population * lossRate);
                        c.Rule -= (int)(c.Rule * lossRate);
                        // Disasters cut AntiDisaster by CITY_EXTRA_LOSSRATE more than the other
                        // stats.
                        c.AntiDisaster -= (int)(c.AntiDisaster * (GameParams.CITY_EXTRA_LOSSRATE + lossRate));
                    }
                    break;
                case GameEventType.Riot:
                    foreach (var c in e.RelatedCities)
                    {
                        float lossRate = CoreMethod.Event_RiotLossRate(c);
                        c.Commerce -= (int)(c.Commerce * lossRate);
                        c.Farm -= (int)(c.Farm * lossRate);
                        c.Population -= (int)(c.Population * lossRate);
                        c.AntiDisaster -= (int)(c.AntiDisaster * lossRate);
                        // Riots take the extra loss from Rule instead, and AntiDisaster loses only
                        // lossRate.
                        c.Rule -= (int)(c.Rule * (GameParams.CITY_EXTRA_LOSSRATE + lossRate));
                    }
                    break;
            }
        }
    }
}
