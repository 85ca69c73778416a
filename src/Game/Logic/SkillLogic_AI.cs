/*
 * Lets skills bend AI decisions at three points: ranking generals for appointment, a flag set at
 * fight start from the player's general, and the weight of a candidate battle strategy. Each hook
 * only raises a score or sets a value the caller passes in.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
	public static partial class SkillLogic
	{
		/// <summary>
		/// 在委任时，影响AI的将军选择
		/// </summary>
		/// <param name="kingdom"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public static List<General> AI_ApplyLeaderForKingdom(Kingdom kingdom, int count)
		{
			// A holder of skill 27 or 86 gets 999 added to its LeaderScore, which puts it ahead of
			// any general it trails by less than that; Take then keeps the top count.
			return kingdom.GetGenerals().OrderByDescending(g => g.LeaderScore + (g.AdaptSkill(27) || g.AdaptSkill(86) ? 999 : 0)).Take(count).ToList();
		}

		/// <summary>
		/// 在战斗开始，影响AI的决定
		/// </summary>
		/// <param name="fight"></param>
		/// <param name="aiLeadGrant"></param>
		public static void AI_ApplyeFightStart(Fight fight, ref bool aiLeadGrant)
		{
			var playerGeneral = fight.PlayerArmy.General.Data;
			// Can only set the flag to true; a false value passed in stays false when the
			// condition fails.
			if (playerGeneral.AdaptSkill(97) && !fight.InCastle)
			{
				aiLeadGrant = true;
			}
		}

		/// <summary>
		/// AI某将军在战斗时，影响可使用计策的权重
		/// </summary>
		/// <param name="army"></param>
		/// <param name="strategy"></param>
		/// <param name="weight"></param>
		public static void AI_ApplyBattleStrategyWeight(BattleArmy army, BattleStrategy strategy, ref int weight)
		{
			var casterGeneral = army.General.Data;
			// Bonuses stack: a general holding both 64 and 320 adds 90 to the weight of False.
			if (strategy == BattleStrategy.False && casterGeneral.AdaptSkill(64))
			{
				// 陷阱
				weight += 50;
			}
			if (strategy == BattleStrategy.False && casterGeneral.AdaptSkill(320))
			{
				weight += 40;
			}
			if (strategy == BattleStrategy.Fire && casterGeneral.AdaptSkill(321))
			{
				weight += 30;
			}
		}
	}
}
