/*
 * Holds one general's state: attributes parsed from a row of text columns, career counters and
 * per-kingdom relationship values. A General is built either from a data row, which sets Id from
 * column 0 and hands the row to Populate, or from values chosen by the player. Both paths end in
 * Init, so every list exists. Populate fills only fields still at their not-loaded marker, so it
 * can run over an object restored from a save. The row it keeps lets Reset restore base attributes
 * later.
 */
using UnityEngine;
using Game.Core;
using Game.Logic;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    /// <summary>
    /// 武将与势力的之间的关系
    /// </summary>
    [System.Serializable]
    public class GeneralKingdomRelationship
    {
        /// <summary>
        /// 势力ID
        /// </summary>
        private short kingdomId;        // 势力ID
        /// <summary>
        /// 数值
        /// </summary>
        private sbyte relationship;     // 和这个势力的关系值 

        /// <summary>
        /// A new relationship starts at zero with the given kingdom.
        /// </summary>
        public GeneralKingdomRelationship(short _kingdomId)
        {
            kingdomId = _kingdomId;             // 势力ID
            relationship = 0;                   // 和这个势力的关系值 
        }
        /// <summary>
        /// 势力ID
        /// </summary>
        public short KingdomId { get { return kingdomId; } }
        /// <summary>
        /// 数值
        /// </summary>
        public sbyte Relationship
        {
            get { return relationship; }
            set 
            {
                //钳位在-10与10之间
                relationship = (sbyte)GameMath.Clamp(value, GameParams.GENERAL_KINGDOM_RELATIONSHIP_MIN, GameParams.GENERAL_KINGDOM_RELATIONSHIP_MAX);
            }
        }
    }
    /// <summary>
    /// 武将战绩
    /// </summary>
    [System.Serializable]
    public class GeneralCareer
    {
        /// <summary>
        /// 成就：作战歼灭兵数
        /// </summary>
        public int ArmyKillByFight { get; set; }
        /// <summary>
        /// 成就：策略歼灭兵数
        /// </summary>
        public int ArmyKillByStategy { get; set; }
        /// <summary>
        /// 成就：武将杀死
        /// </summary>
        public ushort GeneralKill { get; set; }
        /// <summary>
        /// 成就：武将捕获数
        /// </summary>
        public ushort GeneralCapture { get; set; }
        /// <summary>
        /// 成就：战斗胜利数
        /// </summary>
        public ushort FightWin { get; set; }
        /// <summary>
        /// 成就：单挑胜利数
        /// </summary>
        public ushort DuelWin { get; set; }
        /// <summary>
        /// 成就：会战胜利数
        /// </summary>
        public ushort BattleWin { get; set; }
        /// <summary>
        /// 成就：策略成功数
        /// </summary>
        public ushort StrategySuccess { get; set; }
        /// <summary>
        /// 成就：治安获得
        /// </summary>
        public int Development { get; set; }
        /// <summary>
        /// 成就：交涉成功数
        /// </summary>
        public ushort DiplomacySuccess { get; set; }
        /// <summary>
        /// 成就：四夷臣
        /// </summary>
        public bool Four1General { get; set; }
    }

    /// <summary>
    /// 武将
    /// </summary>
    [System.Serializable]
    public class General : Element
    {
        #region private fields
        private GeneralSex sex;
        private short avatarId;
        /// <summary>
        /// startMethod and startRelatedId have no marker; Populate always overwrites them from the
        /// row, even over a loaded save.
        /// </summary>
        private GeneralStartMethod startMethod;
        private short startRelatedId;
        /// <summary>
        /// Minus one marks a value not yet loaded, so Populate fills only these and keeps any value
        /// already set, such as the values of a save.
        /// </summary>
        private short cityId = -1;
        /// <summary>
        /// status and form use -1 cast to the enum as the same not-loaded marker as the numeric
        /// fields.
        /// </summary>
        private GeneralStatus status = (GeneralStatus)(-1);
        private short startYear = -1;
        private int stamina = -1;
        /// <summary>
        /// When still -1, currentStamina is filled from stamina rather than from a column, so a
        /// freshly loaded general starts at full stamina.
        /// </summary>
        private int currentStamina = -1;
        private int force = -1;
        private int intelligence = -1;
        private int morality = -1;
        private int loyal = -1;
        private int army = -1;
        private int level = -1;
        private int experience = -1;
        private int activity = -1;
        private GeneralForm form = (GeneralForm)(-1);
        /// <summary>
        /// armyType has no -1 initializer; Populate treats ArmyType.None as not loaded instead.
        /// </summary>
        private ArmyType armyType;
        private short weaponId = -1;
        private short armorId = -1;
        /// <summary>
        /// Null marks not loaded. Populate parses column 20 into this list, and Init replaces a
        /// remaining null with an empty list.
        /// </summary>
        private List<EquipmentType> equipmentAdaptions;
        /// <summary>
        /// Skill ids: Skill itself is not saved, Skills looks them up in GameData.
        /// </summary>
        private List<short> skillIds;
        private GeneralCareer career;
        /// <summary>
        /// Each entry carries its own kingdom id. KingdomRelationship hands out this same list, so
        /// callers change it directly.
        /// </summary>
        private List<GeneralKingdomRelationship> kingdomRelationship;
        /// <summary>
        /// Marks, comment and the data row are not saved; Populate reads them again after loading.
        /// </summary>
        [System.NonSerialized]
        private string specialMark;
        [System.NonSerialized]
        private string comment;
        [System.NonSerialized]
        private string[] originalData;
        #endregion

        public General(string[] data)
        {
            // Column 0 must parse as a short. Id is set first because Populate never reads column
            // 0.
            Id = short.Parse(data[0]);
            Populate(data);
        }

        /// <summary>
        /// 玩家创建的武将
        /// </summary>
        public General(short id, string name, GeneralSex sex, int stamina, int force, int intelligence, int morality,
            short avatarId, EquipmentType weaponType, ArmyType armyType)
        {
            Id = id;
            Name = name;
            this.sex = sex;
            this.avatarId = avatarId;
            // Every marker field gets a real value here, so a later Populate keeps them.
            // originalData stays null, so Reset does nothing for this general. specialMark stays
            // null, so IsSpecial is false.
            cityId = 0;
            status = GeneralStatus.NotStart;
            startYear = 0;
            this.stamina = currentStamina = stamina;
            this.force = force;
            this.intelligence = intelligence;
            this.morality = morality;
            loyal = 100;
            army = 0;
            level = 1;
            experience = 0;
            activity = 0;
            form = GeneralForm.Human;
            this.armyType = armyType;
            weaponId = armorId = 0;
            // The general adapts only to the chosen weapon type at first; SetWeaponAdaption can
            // add more.
            equipmentAdaptions = new List<EquipmentType> { weaponType };
            Init();
        }

        #region public methods
        /// <summary>
        /// 以数据填充武将
        /// </summary>
        public void Populate(string[] data)
        {
            // The row is kept for Reset. Columns are: 1 name, 2 sex, 3 avatar, 4 city, 5 status, 6
            // start year, 7 start method, 8 related id, 9 stamina, 10 force, 11 intelligence, 12
            // morality, 13 loyalty, 14 army, 15 level, 16 experience, 17 activity, 18 form, 19
            // army type, 20 equipment adaptions, 21 weapon, 22 armor, 23 skills, then an optional
            // 24 special mark and 25 comment.
            originalData = data;
            if (string.IsNullOrEmpty(Name))
                Name = data[1];
            // Sex and avatar are always taken from the row, not only when unset.
            sex = (GeneralSex)byte.Parse(data[2]);
            avatarId = short.Parse(data[3]);
            if (cityId == -1)
                cityId = short.Parse(data[4]);
            if (status == (GeneralStatus)(-1))
                status = (GeneralStatus)int.Parse(data[5]);
            if (startYear == -1)
                startYear = short.Parse(data[6]);
            startMethod = (GeneralStartMethod)byte.Parse(data[7]);
            startRelatedId = short.Parse(data[8]);
            if (stamina == -1)
                stamina = int.Parse(data[9]);
            // This runs after stamina is settled. With both unset, current stamina equals the
            // row's stamina; a saved current stamina is kept.
            if (currentStamina == -1)
                currentStamina = stamina;
            if (force == -1)
                force = int.Parse(data[10]);
            if (intelligence == -1)
                intelligence = int.Parse(data[11]);
            if (morality == -1)
                morality = int.Parse(data[12]);
            if (loyal == -1)
                loyal = int.Parse(data[13]);
            if (army == -1)
                army = int.Parse(data[14]);
            if (level == -1)
                level = int.Parse(data[15]);
            if (experience == -1)
                experience = int.Parse(data[16]);
            if (activity == -1)
                activity = int.Parse(data[17]);
            if (form == (GeneralForm)(-1))
                form = (GeneralForm)int.Parse(data[18]);
            if (armyType == ArmyType.None)
                armyType = (ArmyType)int.Parse(data[19]);
            if (equipmentAdaptions == null)
                equipmentAdaptions = GameData.GetIdsByData(data[20]).Select(t => (EquipmentType)t).ToList();
            if (weaponId == -1)
                weaponId = short.Parse(data[21]);
            if (armorId == -1)
                armorId = short.Parse(data[22]);
            if (skillIds == null)
                skillIds = GameData.GetIdsByData(data[23]).ToList();
            // A row with only 24 or 25 columns leaves the mark or comment empty rather than
            // failing.
            specialMark = data.Length > 24 ? data[24] : string.Empty;
            comment = data.Length > 25 ? data[25] : string.Empty;
            // Init creates the career and relationship list, which Populate never fills from the
            // row.
            Init();
        }

        /// <summary>
        /// Creates the lists a save may lack; runs after loading and at the end of each constructor.
        /// </summary>
        public void Init()
        {
            if (equipmentAdaptions == null)
                equipmentAdaptions = new List<EquipmentType>();
            if (skillIds == null)
                skillIds = new List<short>();
            if (career == null)
                career = new GeneralCareer();
            if (kingdomRelationship == null)
                kingdomRelationship = new List<GeneralKingdomRelationship>();
        }

        /// <summary>
        /// 恢复武将的原始能力
        /// </summary>
        public void Reset(int level)
        {
            // A general with no stored row, such as one the player created, is left unchanged.
            if (originalData == null)
                return;
            // Only base attributes, level, experience, form, army type, adaptions and skills come
            // back from the row. Loyalty, army, city, status, equipment ids and career keep their
            // current values. Current stamina returns to full stamina.
            stamina = currentStamina = int.Parse(originalData[9]);
            force = int.Parse(originalData[10]);
            intelligence = int.Parse(originalData[11]);
            morality = int.Parse(originalData[12]);
            this.level = int.Parse(originalData[15]);
            experience = int.Parse(originalData[16]);
            form = (GeneralForm)int.Parse(originalData[18]);
            armyType = (ArmyType)int.Parse(originalData[19]);
            equipmentAdaptions = GameData.GetIdsByData(originalData[20]).Select(t => (EquipmentType)t).ToList();
            skillIds = GameData.GetIdsByData(originalData[23]).ToList();
            // After the row's level is restored, the argument is passed to DownLevel.
            this.DownLevel(level);
        }

        public void AddSkill(short skillId)
        {
            // The check keeps skill ids unique, so adding a skill twice leaves one entry.
            if (!skillIds.Contains(skillId))
                skillIds.Add(skillId);
        }

        public void RemoveSkill(short skillId)
        {
            // An id that is not present is ignored; List.Remove returns false without throwing.
            skillIds.Remove(skillId);
        }

        public void ClearSkill()
        {
            skillIds.Clear();
        }

        /// <summary>
        /// 适应兵器
        /// </summary>
        public void SetWeaponAdaption(EquipmentType type)
        {
            // Armor is never recorded as a weapon adaption, and types already present are not
            // added twice.
            if (type != EquipmentType.Armor && !equipmentAdaptions.Contains(type))
                equipmentAdaptions.Add(type);
        }
        #endregion

        #region public properties
        public GeneralSex Sex { get { return sex; } }

        /// <summary>
        /// 头像
        /// </summary>
        public short AvatarId { get { return avatarId; } }

        /// <summary>
        /// GetCity and GetKingdom look the general up by this id, so setting it moves the general
        /// at once for every lookup.
        /// </summary>
        public short CityId { get { return cityId; } set { cityId = value; } }

        public GeneralStatus Status { get { return status; } set { status = value; } }

        public short StartYear { get { return startYear; } set { startYear = value; } }

        public GeneralStartMethod StartMothod { get { return startMethod; } }

        /// <summary>
        /// The general followed or the persuader for Follow and Persuade, the kingdom for Join.
        /// </summary>
        public short StartRelatedId { get { return startRelatedId; } }

        public int Stamina { get { return stamina; } set { stamina = value; } }

        public int CurrentStamina { get { return currentStamina; } set { currentStamina = value; } }

        public int Force { get { return force; } set { force = value; } }

        public int Intelligence { get { return intelligence; } set { intelligence = value; } }

        public int Morality { get { return morality; } set { morality = value; } }

        public int Loyal { get { return loyal; } set { loyal = value; } }

        public int Army { get { return army; } set { army = value; } }

        public int Level { get { return level; } set { level = value; } }

        public int Experience { get { return experience; } set { experience = value; } }

        /// <summary>
        /// Activity has no setter; it changes only through Populate while still at its marker.
        /// </summary>
        public int Activity { get { return activity; } }

        public GeneralForm Form { get { return form; } set { form = value; } }

        public ArmyType ArmyType { get { return armyType; } set { armyType = value; } }

        /// <summary>
        /// A new array is made on each read, so changing it does not change the general;
        /// SetWeaponAdaption adds to the real list.
        /// </summary>
        public EquipmentType[] EquipmentAdaptions { get { return equipmentAdaptions.ToArray(); } }

        public short WeaponId { get { return weaponId; } set { weaponId = value; } }

        public short ArmorId { get { return armorId; } set { armorId = value; } }

        public Skill[] Skills
        {
            // Ids with no skill in GameData are dropped, so the array can be shorter than the
            // stored id list.
            get { return skillIds.Select(GameData.GetSkillById).Where(s => s != null).ToArray(); }
        }

        public string SpecialMark { get { return specialMark; } }

        public string Comment { get { return comment; } }

        public GeneralCareer Career { get { return career; } }

        /// <summary>
        /// This is the live list, not a copy.
        /// </summary>
        public List<GeneralKingdomRelationship> KingdomRelationship { get { return kingdomRelationship; } }

        /// <summary>
        /// 君主
        /// </summary>
        public bool IsKing
        {
            get
            {
                // The kingdom is reached through the general's city, so a general whose city
                // cannot be found is never king.
                var kingdom = this.GetKingdom();
                return kingdom != null && kingdom.KingGeneralId == Id;
            }
        }

        /// <summary>
        /// 太守
        /// </summary>
        public bool IsLeader
        {
            get
            {
                var city = this.GetCity();
                return city != null && city.LeaderId == Id;
            }
        }

        /// <summary>
        /// Exactly one general id counts as emperor: SpecialEventLogic.GENERAL_HAN.
        /// </summary>
        public bool IsEmperor { get { return Id == SpecialEventLogic.GENERAL_HAN; } }

        /// <summary>
        /// 玩家创建的武将
        /// </summary>
        public bool IsCustom { get { return Id >= GameParams.GENERAL_CUSTOM_ID_MIN; } }

        /// <summary>
        /// 特殊武将
        /// </summary>
        public bool IsAdvanced { get { return Id >= GameParams.GENERAL_SPECIAL_ID_MIN && !IsCustom; } }

        /// <summary>
        /// 有特殊标记的武将
        /// </summary>
        public bool IsSpecial { get { return !string.IsNullOrEmpty(specialMark); } }

        /// <summary>
        /// 名将
        /// </summary>
        public bool IsSuper { get { return force >= 90 || intelligence >= 90; } }

        /// <summary>
        /// 武官
        /// </summary>
        public bool IsMilitary { get { return force >= intelligence; } }

        /// <summary>
        /// 综合评分
        /// </summary>
        public int Score { get { return MilitaryScore + GameMath.ScoreProperty(morality); } }

        /// <summary>
        /// 军事评分
        /// </summary>
        public int MilitaryScore { get { return GameMath.ScoreProperty(force) + GameMath.ScoreProperty(intelligence); } }

        /// <summary>
        /// 内政评分
        /// </summary>
        public int AdminScore { get { return GameMath.ScoreProperty(intelligence) + GameMath.ScoreProperty(morality); } }

        /// <summary>
        /// 统帅评分
        /// </summary>
        public int LeaderScore { get { return Score + level * 10; } }

        /// <summary>
        /// 战力评分
        /// </summary>
        public int ForceScore { get { return MilitaryScore + army / 10; } }
        #endregion
    }
}
