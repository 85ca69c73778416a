/*
 * Holds one city's state, built from a row of string fields and able to refill or reset itself
 * from that row. Populate fills each persisted field only while it still holds its unset marker,
 * so values that are already present are kept. Fields marked NonSerialized are reloaded from the
 * row on every call. Setters bound most stats, and the score properties combine these values with
 * the city's generals and its connected cities to compare force.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Logic;

namespace Game.Data {
    [Serializable]
    public class City : Element {

        #region private fields
        /// <summary>
        /// These are the unset markers that Populate checks: -1 for the kingdom and numeric stats,
        /// 0 for the leader, and an empty Name for the name.
        /// </summary>
        private short kingdomId = -1;
        private short leaderId;
        private int gold = -1;
        private int food = -1;
        private int population = -1;
        private int farm = -1;
        private int antiDisaster = -1;
        private int rule = -1;
        private int redif = -1;
        private int commerce = -1;
        private int treasure = -1;
        /// <summary>
        /// Init creates this list when it is missing, so it is non-null once Populate has run.
        /// </summary>
        private List<GameEventType> cityEvents; 
        /// <summary>
        /// These fields are left out of serialization. They include originalData, the raw row that
        /// Reset reads back.
        /// </summary>
        [NonSerialized]
        private Point largeMapPosition;
        [NonSerialized]
        private string markets;
        [NonSerialized]
        private int foodSellPrice;
        [NonSerialized]
        private int foodBuyPrice;
        [NonSerialized]
        private short[] connectedCityIds;
        [NonSerialized]
        private short battlefieldId;
        [NonSerialized]
        private string[] originalData;
        #endregion

        /// <summary>
        /// Column 0 holds the id; Populate reads the rest of the row.
        /// </summary>
        public City(string[] data) {
            Id = short.Parse(data[0]);
            Populate(data);
        }

        #region private methods
        private void Init() {
            if (cityEvents == null) {
                cityEvents = new List<GameEventType>();
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Does nothing until Populate has stored a row. Gold and food are zeroed, the other stats
        /// and markets are reloaded, and kingdom, leader and name are kept. The fields are written
        /// directly, so the setters' bounds do not apply.
        /// </summary>
        public void Reset() {
            if (originalData == null) {
                return;
            }
            gold = 0;
            food = 0;
            population = int.Parse(originalData[7]) * 100;
            farm = int.Parse(originalData[8]);
            antiDisaster = int.Parse(originalData[9]);
            rule = int.Parse(originalData[10]);
            redif = int.Parse(originalData[11]);
            commerce = int.Parse(originalData[12]);
            treasure = int.Parse(originalData[13]);
            markets = originalData[14];
        }

        /// <summary>
        /// Columns read: 1 name, 2 map position, 3 kingdom, 4 leader, 5 gold, 6 food, 7 population
        /// in hundreds (35 becomes 3500), 8 to 13 farm, anti-disaster, rule, redif, commerce and
        /// treasure, 14 markets, 16 and 17 food sell and buy prices, 18 connected ids, 19
        /// battlefield.
        /// </summary>
        public void Populate(string[] data) {
            originalData = data;
            Init();
            if (string.IsNullOrEmpty(Name)) {
                Name = data[1];
            }
            if (kingdomId == -1) {
                kingdomId = short.Parse(data[3]);
            }
            if (leaderId == 0) {
                leaderId = short.Parse(data[4]);
            }
            if (gold == -1) {
                gold = int.Parse(data[5]);
            }
            if (food == -1) {
                food = int.Parse(data[6]);
            }
            if (population == -1) {
                population = int.Parse(data[7]) * 100;
            }
            if (farm == -1) {
                farm = int.Parse(data[8]);
            }
            if (antiDisaster == -1) {
                antiDisaster = int.Parse(data[9]);
            }
            if (rule == -1) {
                rule = int.Parse(data[10]);
            }
            if (redif == -1) {
                redif = int.Parse(data[11]);
            }
            if (commerce == -1) {
                commerce = int.Parse(data[12]);
            }
            if (treasure == -1) {
                treasure = int.Parse(data[13]);
            }
            largeMapPosition = GameData.GetPointByData(data[2]);
            markets = data[14];
            foodSellPrice = int.Parse(data[16]);
            foodBuyPrice = int.Parse(data[17]);
            connectedCityIds = GameData.GetIdsByData(data[18]);
            battlefieldId = short.Parse(data[19]);
        }

        public Point MapPosition {
            get { return largeMapPosition; }
        }
        #endregion

        #region public properties

        public int DevelopmentScore {
            // Population counts in hundreds here: commerce 200, farm 300 and population 25000 give
            // 200 + 300 + 250 = 750.
            get { return Commerce + Farm + Population / 100; }
        }

        public int ForceScore {
            // A kingdom id of 0 scores 0. Otherwise this sums the force scores of the first ten
            // generals in GetGenerals order, while AllForceScore sums all of them.
            get { return KingdomId == 0 ? 0 : TopGenerals.Sum(g => g.ForceScore); }
        }

        public int AllForceScore {
            get { return KingdomId == 0 ? 0 : this.GetGenerals().Sum(g => g.ForceScore); }
        }

        public General[] TopGenerals {
            get { return this.GetGenerals().Take(10).ToArray(); }
        }

        public int EnemyForceScore {
            get {
                // Only connected cities of another non-zero kingdom count. An allied city's score
                // is halved with integer division, so 901 counts as 450, and the largest result is
                // returned, or 0 when no such neighbour exists.
                var enemies = this.GetConnectedCities().Where(c => c.KingdomId != 0 && c.KingdomId != KingdomId).ToArray();
                return enemies.Length == 0 ? 0 :
                       enemies.Max(c => c.ForceScore / (this.GetKingdom().IsAlliance(c.GetKingdom()) ? 2 : 1));
            }
        }

        public City TopEnemyCity {
            get {
                // Ranks the same neighbours by the same halved score and returns the top one, or
                // null when there is none.
                return this.GetConnectedCities().Where(c => c.KingdomId != 0 && c.KingdomId != KingdomId).
                            OrderByDescending(c => c.ForceScore / (this.GetKingdom().IsAlliance(c.GetKingdom()) ? 2 : 1)).FirstOrDefault();
            }
        }

        public short KingdomId {
            get { return kingdomId; }
            set { kingdomId = value; }
        }

        public short LeaderId {
            get { return leaderId; }
            set { leaderId = value; }
        }

        public int Gold {
            get { return gold; }
            set { gold = GameMath.Clamp(value, 0, GameParams.CITY_MAX_RESOURCE); }
        }

        public int Food {
            get { return food; }
            set { food = GameMath.Clamp(value, 0, GameParams.CITY_MAX_RESOURCE); }
        }

        public int Population {
            get { return population; }
            // value / 100 * 100 truncates to a multiple of 100, so 1250 becomes 1200 and 50
            // becomes 0, before GameMath.Clamp applies the bounds 100 and CITY_MAX_POPULATION.
            set { population = GameMath.Clamp(value / 100 * 100, 100, GameParams.CITY_MAX_POPULATION); }
        }

        public int Farm {
            get { return farm; }
            set { farm = GameMath.Clamp(value, 0, GameParams.CITY_MAX_DEVELOPMENT); }
        }

        public int AntiDisaster {
            get { return antiDisaster; }
            set { antiDisaster = GameMath.Clamp(value, 0, GameParams.CITY_MAX_ANTIDISASTER); }
        }

        public int Rule {
            get { return rule; }
            set { rule = GameMath.Clamp(value, 0, GameParams.CITY_MAX_RULE); }
        }

        public int Redif {
            get { return redif; }
            set { redif = value; }
        }

        public int Commerce {
            get { return commerce; }
            set { commerce = GameMath.Clamp(value, 0, GameParams.CITY_MAX_DEVELOPMENT); }
        }

        public int Treasure {
            get { return treasure; }
            set { treasure = GameMath.Clamp(value, 0, GameParams.CITY_MAX_TREASURE); }
        }

        public string Markets {
            get { return markets; }
        }

        public bool HasMarket(CityMarket market) {
            // Each market is one character of the markets string, matched by casting the enum
            // value to char.
            return markets.Contains((char)market);
        }

        public int FoodSellPrice {
            get { return foodSellPrice; }
        }

        public int FoodBuyPrice {
            get { return foodBuyPrice; }
        }

        public short[] ConnectedCityIds {
            get { return connectedCityIds; }
        }

        public short BattleFieldId {
            get { return battlefieldId; }
        }

        public List<GameEventType> CityEvents {
            get { return cityEvents; }
        }
        #endregion
    }
}
