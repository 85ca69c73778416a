/*
 * Holds one side's starting state for a battle: its side, food, gold, action points and the list
 * of armies, one per general. The constructor builds the list with the leader's army first,
 * flagged as leader, and then one army for each other general id. The Leader property finds that
 * flagged entry again by scanning the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameFramework;

namespace Game.Data
{
    /// <summary>
    /// 战争部队数据。
    /// </summary>
    [Serializable]
    public class BattleCorpsData
    {
        /// <summary>
        /// 初始化战争部队数据。
        /// </summary>
        public BattleCorpsData(BattleSide side, int food, int gold, short leaderGeneralId, short[] otherGeneralIds)
        {
            Side = side;
            Food = food;
            Gold = gold;
            ActionPoint = 0;
            Armies = new List<BattleArmyData>();

            // The leader is added first whether or not its id also appears in otherGeneralIds.
            Armies.Add(new BattleArmyData(leaderGeneralId, true));
            // Only ids equal to the leader are filtered out, so other repeated ids each get their
            // own army; for leader 5 and ids {5, 7, 7}, the list becomes 5 (leader), 7, 7.
            foreach (var id in otherGeneralIds.Where(id => id != leaderGeneralId))
            {
                Armies.Add(new BattleArmyData(id, false));
            }
        }

        /// <summary>
        /// 获取阵营。
        /// </summary>
        public BattleSide Side { get; private set; }

        /// <summary>
        /// 获取或设置粮食。
        /// </summary>
        public int Food { get; set; }

        /// <summary>
        /// 获取或设置金钱。
        /// </summary>
        public int Gold { get; set; }

        /// <summary>
        /// 获取或设置行动点数。
        /// </summary>
        public short ActionPoint { get; set; }

        /// <summary>
        /// 获取部队列表。
        /// </summary>
        public List<BattleArmyData> Armies { get; private set; }

        /// <summary>
        /// 获取大将。
        /// </summary>
        public BattleArmyData Leader
        {
            get
            {
                // Returns the first army flagged IsLeader, or null if none in the list is flagged.
                return Armies.Where(a => a.IsLeader).FirstOrDefault();
            }
        }
    }
}
