/*
 * Holds the state of one game: scenario, calendar, kingdom turn order, player and current kingdom,
 * and the collections of kingdoms, cities, generals and equipment. Each collection is kept twice,
 * as a serialized list and as a non-serialized dictionary keyed by Id, and the public properties
 * hand out the dictionaries. InitData copies the inputs into fresh lists and builds the
 * dictionaries, and the Add methods then keep both copies in step. Because the dictionaries are
 * not serialized, after loading the Make*Dict methods must run before the dictionary properties or
 * Add methods are used.
 */
using System;
using System.Collections.Generic;
using Game.Logic;
using Game.UI;
using UnityEngine;

namespace Game.Data
{
    /// <summary>游戏</summary>
    [Serializable]
    public class GamePlay
    {
        /// <summary>
        /// Year and StartYear are left at 0 here, so PassYear and PassMonth only mean something
        /// once the caller sets them.
        /// </summary>
        public GamePlay()
        {
            difficulty = Difficulty.General;
            Month = 1;
            CurrentKingdomIndex = 0;
            Status = GamePlayStatus.Running;
            attornery = new Attorney(AttorneyStatus.Empty);
            _currentMonthAttackCityIDs = new List<short>();
            _targetKingdomId = 0;
            savedFuncString = "-1";
        }

        /// <summary>
        /// Equipment is built first, then kingdoms, cities and generals; each list is a new copy,
        /// so adding or removing items in the caller's collections later does not reach this game.
        /// A duplicate Id in any input makes Dictionary.Add throw and stops the remaining steps.
        /// </summary>
        public void InitData(IEnumerable<Kingdom> _kingdoms, IEnumerable<City> _cities, IEnumerable<General> _generals,
            IEnumerable<Equipment> _equipments)
        {
            equipments = new List<Equipment>(_equipments);
            MakeEquipmentDict();
            kingdoms = new List<Kingdom>(_kingdoms);
            MakeKingdomDict();
            cities = new List<City>(_cities);
            MakeCityDict();
            generals = new List<General>(_generals);
            MakeGeneralDict();


            // Zero is the field's default, as on a new game; a loaded value that is already
            // non-zero is kept.
            if (adventurePossibleInYear == 0)
            {
                adventurePossibleInYear = 2; //保证初始化的时候有可能进行
            }
        }

        /// <summary>
        /// Rebuilds the lookup from the list by Id, replacing any earlier dictionary; the other
        /// Make*Dict methods follow the same pattern and throw on a duplicate Id.
        /// </summary>
        public void MakeKingdomDict()
        {
            kingdomDict = new Dictionary<short, Kingdom>();
            foreach (var kingdom in kingdoms) kingdomDict.Add(kingdom.Id, kingdom);
        }

        public void MakeCityDict()
        {
            cityDict = new Dictionary<short, City>();
            foreach (var city in cities) cityDict.Add(city.Id, city);
        }

        public void MakeGeneralDict()
        {
            generalDict = new Dictionary<short, General>();
            foreach (var general in generals) generalDict.Add(general.Id, general);
        }

        public void MakeEquipmentDict()
        {
            equipmentDict = new Dictionary<short, Equipment>();
            foreach (var equipment in equipments) equipmentDict.Add(equipment.Id, equipment);
        }


        /// <summary>
        /// Adds to both the list and the dictionary only when the Id is new, so a repeated Id is
        /// ignored and the first object stays; the dictionary must already exist. AddCity,
        /// AddGeneral and AddEquipment behave the same way.
        /// </summary>
        public void AddKingdom(Kingdom kingdom)
        {
            if (!kingdomDict.ContainsKey(kingdom.Id))
            {
                kingdoms.Add(kingdom);
                kingdomDict.Add(kingdom.Id, kingdom);
            }
        }


        public void AddCity(City city)
        {
            if (!cityDict.ContainsKey(city.Id))
            {
                cities.Add(city);
                cityDict.Add(city.Id, city);
            }
        }


        public void AddGeneral(General general)
        {
            if (!generalDict.ContainsKey(general.Id))
            {
                generals.Add(general);
                generalDict.Add(general.Id, general);
            }
        }

        public void AddEquipment(Equipment equipment)
        {
            if (!equipmentDict.ContainsKey(equipment.Id))
            {
                equipments.Add(equipment);
                equipmentDict.Add(equipment.Id, equipment);
            }
        }


        /// <summary>当前势力</summary>
        public Kingdom CurrentKingdom
        {
            get => currentKingdom;
            set => currentKingdom = value;
        }


        /// <summary>剧本名称</summary>
        public string ScenarioName
        {
            get => scenarioName;
            set => scenarioName = value;
        }

        /// <summary>玩家势力</summary>
        public Kingdom PlayerKingdom
        {
            get => myKingdom;
            set => myKingdom = value;
        }

        /// <summary>命令次数</summary>
        public int CommandCount
        {
            // Clamped on both write and read, so reads always fall within 0 to 99, e.g. setting
            // 120 stores 99 and setting -3 stores 0.
            get => GameMath.Clamp(commandCount, 0, 99);
            set => commandCount = GameMath.Clamp(value, 0, 99);
        }

        /// <summary>开始年份</summary>
        public short StartYear
        {
            get => startYear;
            set => startYear = value;
        }

        /// <summary>年份</summary>
        public short Year
        {
            get => year;
            set => year = value;
        }

        /// <summary>月份</summary>
        public short Month
        {
            get => month;
            set => month = value;
        }

        /// <summary>势力行动顺序id列表</summary>
        public short[] CurrentKingdomQueue
        {
            get => currentKingdomQueue;
            set => currentKingdomQueue = value;
        }

        /// <summary>当前势力index</summary>
        public int CurrentKingdomIndex
        {
            get => currentKingdomIndex;
            set => currentKingdomIndex = value;
        }

        /// <summary>游戏时间</summary>
        public int PlayTime
        {
            get => playTime;
            set => playTime = value;
        }

        /// <summary>所有势力</summary>
        public Dictionary<short, Kingdom> Kingdoms
        {
            // Returns the live dictionary, so entries added through it do not reach the list that
            // is saved; AddKingdom keeps both in step.
            get => kingdomDict;
        }

        /// <summary>所有城池</summary>
        public Dictionary<short, City> Cities
        {
            get => cityDict;
        }

        /// <summary>所有武将</summary>
        public Dictionary<short, General> Generals
        {
            get => generalDict;
        }

        /// <summary>所有装备</summary>
        public Dictionary<short, Equipment> Equipments
        {
            get => equipmentDict;
        }

        /// <summary>任务列表</summary>
        public List<GameTask> Tasks
        {
            // Created on first access, so callers never receive null even when no task list was
            // loaded.
            get
            {
                if (tasks == null)
                {
                    tasks = new List<GameTask>();
                }

                return tasks;
            }
        }

        /// <summary>游戏状态</summary>
        public GamePlayStatus Status
        {
            get => status;
            set => status = value;
        }

        /// <summary>剧本ID</summary>
        public short ScenarioId
        {
            get => scenarioId;
            set => scenarioId = value;
        }

        /// <summary>游戏难度</summary>
        public Difficulty Difficulty
        {
            get => difficulty;
            set => difficulty = value;
        }

        /// <summary>
        /// 代理人
        /// </summary>
        public Attorney Attornery
        {
            get => attornery;
            set => attornery = value;
        }

        public List<short> CurrentMonthAttackCityIDs
        {
            get => _currentMonthAttackCityIDs;
            set => _currentMonthAttackCityIDs = value;
        }

        /// <summary>经历年份</summary>
        public int PassYear
        {
            // Counts the start year as year 1, e.g. StartYear 190 and Year 192 give 3.
            get => Year - StartYear + 1;
        }

        public int PassMonth
        {
            // Months elapsed counting the current month, e.g. StartYear 190, Year 192 and Month 5
            // give 2 * 12 + 5 = 29.
            get => (Year - StartYear) * 12 + Month;
        }

        public short TargetKingdomId
        {
            get => _targetKingdomId;
            set => _targetKingdomId = value;
        }

        /// <summary>
        /// 当前月份
        /// </summary>
        public YearMonth CurrentYearMonth
        {
            // A new YearMonth is created on every read.
            get => new YearMonth(Year, Month);
        }


        [SerializeField]
        private string savedFuncString;
        [SerializeField]
        private short scenarioId;
        /// <summary>
        /// Status and the current kingdom are not saved; after loading they keep whatever the
        /// deserializer leaves until the game sets them again.
        /// </summary>
        [NonSerialized]
        private GamePlayStatus status;

        //<summary >剧本名称</summary >
        [SerializeField]
        private string scenarioName;

        [NonSerialized]
        private Kingdom currentKingdom;

        /// <summary>所有势力</summary>
        [SerializeField]
        private List<Kingdom> kingdoms;

        // 当前代表的势力
        [SerializeField]
        private Kingdom myKingdom;

        [NonSerialized]
        private Dictionary<short, Kingdom> kingdomDict;

        /// <summary>所有城池</summary>
        [SerializeField]
        private List<City> cities;

        [NonSerialized]
        private Dictionary<short, City> cityDict;

        /// <summary>所有武将</summary>
        [SerializeField]
        private List<General> generals;

        [NonSerialized]
        private Dictionary<short, General> generalDict;

        /// <summary>所有装备</summary>
        [SerializeField]
        private List<Equipment> equipments;

        [NonSerialized]
        private Dictionary<short, Equipment> equipmentDict;

        /// <summary>待办任务列表</summary>
        [SerializeField]
        private List<GameTask> tasks;

        /// <summary> 代理人 </summary>
        [SerializeField]
        private Attorney attornery;

        //AI当前月份攻击城池的集合
        [SerializeField]
        private List<short> _currentMonthAttackCityIDs;


        [SerializeField]
        private short _targetKingdomId;


        /// <summary>命令的次数</summary>
        [SerializeField]
        private int commandCount;

        [SerializeField]
        private short startYear;

        [SerializeField]
        private short year;

        [SerializeField]
        private short month;


        /* 势力回合行动列表，以做到行动顺序和每年都不一样*/
        [SerializeField]
        private short[] currentKingdomQueue;

        /* 当前势力下标
        * 当保存游戏的时候，会一起保存下来。加载游戏的时候会从该变量的位置继续无逻辑回合*/
        [SerializeField]
        private int currentKingdomIndex;

        [SerializeField]
        private int playTime;


        /* 游戏难度 */
        [SerializeField]
        private Difficulty difficulty;

        /// <summary>
        /// Stored as ushort and byte, and the property setters take those same types, so callers
        /// must narrow wider values themselves.
        /// </summary>
        [SerializeField]
        private ushort adventureCount;

        [SerializeField]
        private byte adventurePossibleInYear;

        public ushort AdventureCount
        {
            get => adventureCount;
            set => adventureCount = value;
        }

        public byte AdventurePossibleCountInYear
        {
            get => adventurePossibleInYear;
            set => adventurePossibleInYear = value;
        }

        public string SavedFuncString
        {
            get => savedFuncString;
            set => savedFuncString = value;
        }
    }
}
