using UnityEngine;
using Game.Core;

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
        /// A new relationship with a kingdom starts at 0.
        /// </summary>
        public GeneralKingdomRelationship(short _kingdomId)
        {
            // The kingdom id is fixed by the constructor and has no setter.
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
            // Values are clamped to the range -10 to 10 before the cast to sbyte, so 15 is stored
            // as 10 and the cast cannot overflow.
            set 
            {
                //钳位在-10与10之间
                relationship = (sbyte)GameMath.Clamp(value, -10, 10);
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
}
