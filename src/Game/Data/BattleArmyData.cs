using System.Collections.Generic;
using Game.Data;
using Game.Logic;

namespace Game.Data {
	[System.Serializable]
	public class BattleArmyData {

		private short _generalId;

		public BattleArmyData(short generalId, bool isLeader) {
			Status = BattleArmyStatus.Active;
			IsLeader = isLeader;
			CanFlee = true;
			CanAttack = true;
			ActionPoint = 0;
			Priority = 0;
			DelayStrategies = new List<BattleDelayStrategy>();
			_generalId = generalId;
			// This must run after _generalId is set, because General looks up the general by that
			// id.
			OriginalArmy = General.Army;
			Buffs = new List<GeneralBuff>();
			AICommand = BattleAICommand.Wait;
		}

		/// <summary>
		/// 状态
		/// </summary>
		public BattleArmyStatus Status { get; set; }

		/// <summary>
		/// 逃跑的城市
		/// </summary>
		public short FleeCityId { get; set; }

		/// <summary>
		/// 是否是领导
		/// </summary>
		public bool IsLeader { get; set; }

		/// <summary>
		/// 在战场上的位置
		/// </summary>
		public Point Location { get; set; }

		/// <summary>
		/// 是否可逃跑
		/// </summary>
		public bool CanFlee { get; set; }

		/// <summary>
		/// 可以攻击
		/// </summary>
		public bool CanAttack { get; set; }

		/// <summary>
		/// 延迟战法
		/// </summary>
		public List<BattleDelayStrategy> DelayStrategies { get; private set; }

		/// <summary>
		/// 原本的军队数
		/// </summary>
		public int OriginalArmy { get; private set; }

		/// <summary>
		/// 行动力
		/// </summary>
		public short ActionPoint { get; set; }

		/// <summary>
		/// 行动优先度
		/// </summary>
		public ushort Priority { get; set; }

		/// <summary>
		/// 将领Buff
		/// </summary>
		public List<GeneralBuff> Buffs { get; set; }

		/// <summary>
		/// 上次所用的将领ID，主要是为了让电脑AI别占一个将领就一直在那里攻
		/// </summary>
		public short LastFightGeneralId { get; set; }

		/// <summary>
		/// AI命令
		/// </summary>
		public BattleAICommand AICommand { get; set; }

		/// <summary>
		/// 获取将领对象
		/// </summary>
		public General General {
			// The general is looked up on every access instead of being cached, so the data always
			// reflects the current general record.
			get { return GameData.GetGeneralById(_generalId); }
		}

		/// <summary>
		/// 保护避免源数据的倒数据乱改
		/// </summary>
		public void KeepDataSafe() {
			// Lists can come back null after deserialization. Calling this restores them to empty
			// lists so that callers can add to them without a null check.
			if (DelayStrategies == null) {
				DelayStrategies = new List<BattleDelayStrategy>();
			}
			if (Buffs == null) {
				Buffs = new List<GeneralBuff>();
			}
		}
	}
}
