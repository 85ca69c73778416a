/*
 * Holds a kingdom's ruler id, AI settings, ambition and diplomatic ties, built either around a
 * king general or from a row of text columns. Scores are computed on demand from the kingdom's
 * cities and generals through the id-based DataExtension lookups, so they follow current
 * ownership. Populate keeps a name and king already restored from a save, and takes the AI fields
 * from the row every time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    /// <summary>
    /// 定义势力的属性
    /// </summary>
    [Serializable]
    public class Kingdom : Element
    {
        /// <summary>
        /// 君主武将ID
        /// </summary>
        short kingGeneralId;
        /// <summary>
        /// 势力状态
        /// </summary>
        KingdomStatus status;
        /// <summary>
        /// AI类型（难度）
        /// </summary>
        short difficulty;
        /// <summary>
        /// 势力的外交关系
        /// </summary>
        List<KingdomDiplomacy> diplomacies;
        /// <summary>
        /// AI的索引
        /// </summary>
        int aiIndex;
        /// <summary>
        /// 势力野心
        /// </summary>
        short ambitious;
        /// <summary>
        /// 旗帜索引
        /// </summary>
        byte flagIndex;
        /// <summary>
        /// 以君主武将构建新的势力实例
        /// </summary>
        public Kingdom(short id, General king)
        {
            this.Id = id;
            // The name is the king's name with 军 appended; AlterKing renames the kingdom the same
            // way when the king changes.
            this.Name = king.Name + "军";
            this.kingGeneralId = king.Id;
            // Difficulty 0 makes IsRandom true for kingdoms built this way.
            this.difficulty = 0;
            // Ambition is the integer mean of the king's three attributes. For example, force 95,
            // intelligence 80 and morality 60 give 235 / 3 = 78.
            this.ambitious = (short)((king.Force + king.Intelligence + king.Morality) / 3);
            this.status = KingdomStatus.Running;
            this.diplomacies = new List<KingdomDiplomacy>();
            this.aiIndex = 0;
        }
        /// <summary>
        /// 根据以字符串数组构造一个实例
        /// </summary>
        public Kingdom(string[] data)
        {
            this.Id = short.Parse(data[0]);
            this.Populate(data);
        }
        /// <summary>
        /// 以字符串数组填充目前的实例
        /// </summary>
        public void Populate(string[] data)
        {
            if (string.IsNullOrEmpty(this.Name))
                this.Name = data[1];
            // A king id of 0 counts as unset, so column 2 is used only then.
            if (this.kingGeneralId == 0)
                this.kingGeneralId = short.Parse(data[2]);
            // Difficulty and ambition are always taken from columns 3 and 4, even over saved
            // values.
            this.difficulty = short.Parse(data[3]);
            this.ambitious = short.Parse(data[4]);
            // A waiting kingdom becomes running on load; other statuses, such as extinct, are
            // kept.
            if (this.status == KingdomStatus.Waiting)
                this.status = KingdomStatus.Running;
            if (this.diplomacies == null)
                this.diplomacies = new List<KingdomDiplomacy>();
            // The AI index starts over at 0 on every Populate.
            this.aiIndex = 0;
        }
        /// <summary>
        /// 势力评分
        /// </summary>
        public int Score
        {
            get
            {
                City[] cities = this.GetCities();
                General[] generals = this.GetGenerals();
                // For example, 3 cities, 12 generals and a ForceScore of 5000 give 3000 + 1200 +
                // 5000 = 9200, so one city outweighs ten generals.
                return (cities.Length * 1000 + generals.Length * 100 + this.ForceScore);
            }
        }
        /// <summary>
        /// 势力战力评分
        /// </summary>
        public int ForceScore
        {
            get
            {
                return this.GetCities().Sum(c => c.ForceScore);
            }
        }
        /// <summary>
        /// 敌军战力评分
        /// </summary>
        public int EnemyForceScore
        {
            get
            {
                return this.GetCities().Sum(c => c.EnemyForceScore);
            }
        }
        /// <summary>
        /// 是否为随机生成的势力
        /// </summary>
        public bool IsRandom
        {
            get { return this.difficulty == 0; }
        }
        /// <summary>
        /// AI在势力内活动的索引
        /// </summary>
        public int AiIndex
        {
            get { return this.aiIndex; }
            set { this.aiIndex = value; }
        }
        /// <summary>
        /// 势力的外交关系
        /// </summary>
        public List<KingdomDiplomacy> Diplomacies
        {
            get { return this.diplomacies; }
            set { this.diplomacies = value; }
        }
        /// <summary>
        /// AI类型（难度）
        /// </summary>
        public short Difficulty
        {
            get { return this.difficulty; }
            set { this.difficulty = value; }
        }
        /// <summary>
        /// 当前势力的状态
        /// </summary>
        public KingdomStatus Status
        {
            get { return status; }
            set { this.status = value; }
        }
        /// <summary>
        /// 君主武将ID
        /// </summary>
        public short KingGeneralId
        {
            get { return this.kingGeneralId; }
            set { this.kingGeneralId = value; }
        }
        /// <summary>
        /// 势力野心
        /// </summary>
        public short Ambitious
        {
            get { return this.ambitious; }
            set { this.ambitious = value; }
        }
        /// <summary>
        /// 旗帜索引
        /// </summary>
        public int FlagIndex
        {
            get { return flagIndex; }
            // The int is narrowed to a byte, so only 0 to 255 read back unchanged; 300 would read
            // back as 44.
            set { flagIndex = (byte)value; }
        }
    }
}
