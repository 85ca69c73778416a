/*
 * Holds one game task: its kind, the city, general and equipment it relates to, messages for
 * start, success and failure, a start and end time, a reward and a status. The constructor sets an
 * open end, no reward and running status.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Data
{
    [System.Serializable]
    public class GameTask
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public TaskType Type { get; private set; }
        public short RelatedCityId { get; set; }
        public short RelatedGeneralId { get; set; }
        public short RelatedEquipmentId { get; set; }

        public string StartComment { get; set; }
        public string SuccessComment { get; set; }
        public string FailComment { get; set; }

        public YearMonth StartTime { get; private set; }
        public YearMonth EndTime { get; set; }

        public TaskReward Reward { get; set; }
        public TaskStatus Status { get; set; }

        /// <summary>
        /// 是否涉及战斗
        /// </summary>
        public bool InBattle { get { return Type == TaskType.FightGeneral || Type == TaskType.RescueGeneral || Type == TaskType.SearchGeneral; } }

        public GameTask(string name, TaskType type, YearMonth startTime)
        {
            // Id is taken from GetHashCode once here and cannot be set from outside the class.
            this.Id = this.GetHashCode();

            this.Name = name;
            this.Type = type;
            this.StartTime = startTime;
            this.EndTime = YearMonth.INFINITE;
            this.Reward = TaskReward.None;
            //默认为进行中
            this.Status = TaskStatus.Running;
        }
    }
}
