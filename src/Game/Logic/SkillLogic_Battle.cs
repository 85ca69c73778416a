/*
 * Skill hooks for the battle map: which strategies a general may use, their success rate,
 * action-point cost, usability, cast range, damage and after-effects, plus turn start and end,
 * battle start, status changes, movement cost and weapon adaptation. Most hooks take a value from
 * the caller and return or write back an adjusted one, so the order of checks inside a method
 * decides how effects combine. Buffs are added to GeneralWrapper objects keyed by source and skill
 * id. ClearSkillOutOfRange, ApplyBattleArmySkillAfterMove and ApplyBattleArmyStatusChange remove
 * them again. ApplyBattleStart runs the after-move hook for each army, then one turn start and end
 * for each corps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
	public static partial class SkillLogic
	{
		/// <summary>
		/// 战斗中将军可使用的计策
		/// </summary>
		/// <param name="generalWrap"></param>
		/// <param name="strategies"></param>
		public static void ApplyBattleStrategies(GeneralWrapper generalWrap, IList<BattleStrategy> strategies)
		{
			// Appends after whatever the caller already listed; skills 2 and 3 add one entry each.
			var general = generalWrap.Data;
			if (general.AdaptSkill(2))
			{
				strategies.Add(BattleStrategy.Voodoo);
			}
			if (general.AdaptSkill(3))
			{
				strategies.Add(BattleStrategy.Flame);
			}
		}

		/// <summary>
		/// 战斗计策成功率
		/// </summary>
		/// <param name="caster"></param>
		/// <param name="target"></param>
		/// <param name="strategy"></param>
		/// <param name="rate"></param>
		public static void ApplyBattleStrategySuccessRate(BattleArmy caster, BattleArmy target, BattleStrategy strategy, ref int rate)
		{
			var casterGeneral = caster.General.Data;
			var targetGeneral = target.General.Data;
			// Generals of every active army on each side, so corps-wide skills apply whichever
			// army holds them.
			var casterGenerals = caster.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
			var targetGenerals = target.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
			// Order matters: 125 sets the maximum first and later checks still add to or subtract
			// from it, while the target's 31 and 60 assign -50 over everything computed before
			// them.
			if (casterGeneral.AdaptSkill(125))
			{
				rate = GameParams.BATTLE_STRATEGY_MAX_SUCCESS;
			}
			if (casterGeneral.AdaptSkill(12))
			{
				rate += 40;
			}
			if (casterGenerals.AdaptSkill(18))
			{
				rate += 10;
			}
			if (targetGeneral.AdaptSkill(31) && casterGeneral.Intelligence < targetGeneral.Intelligence)
			{
				// The rate becomes -50 whatever was accumulated; the checks after this still
				// adjust it.
				rate = -50;
			}
			// Skill 18 cuts both ways: on the caster's corps it adds 10, on the target's corps it
			// removes 10 here, and a target holding 32 alongside a corps with 18 still loses only
			// 10.
			if (targetGeneral.AdaptSkill(32) || targetGenerals.AdaptSkill(18))
			{
				rate -= 10;
			}
			if (targetGenerals.AdaptSkill(24))
			{
				rate -= 20;
			}
			General helper;
			// When the first target ally with 23 yields a lower intelligence fix against the
			// caster than the target does, the difference is added. Example: helperFix 5 and
			// targetFix 12 subtract 7; a helper whose fix is not lower changes nothing.
			if (targetGenerals.AdaptSkill(23, out helper))
			{
				var helperFix = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(casterGeneral.Intelligence, helper.Intelligence);
				var targetFix = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(casterGeneral.Intelligence, targetGeneral.Intelligence);
				if (helperFix < targetFix)
				{
					rate += helperFix - targetFix;
				}
			}
			if (casterGeneral.AdaptSkill(59))
			{
				// For Hit and Trap, force replaces intelligence only when that gives a larger fix,
				// and the rate gains just the difference.
				if (strategy == BattleStrategy.Hit || strategy == BattleStrategy.Trap)
				{
					var forceFix = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(casterGeneral.Force, targetGeneral.Intelligence);
					var intelligenceFix = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(casterGeneral.Intelligence, targetGeneral.Intelligence);
					if (forceFix > intelligenceFix)
					{
						rate += forceFix - intelligenceFix;
					}
				}
			}
			if (casterGeneral.AdaptSkill(96) && casterGeneral.Sex != targetGeneral.Sex)
			{
				// Against an opposite-sex target, compares the fix with intelligence raised by 20
				// to the plain fix and adds any gain.
				var raisedFix = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(casterGeneral.Intelligence + 20, targetGeneral.Intelligence);
				var normalFix = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(casterGeneral.Intelligence, targetGeneral.Intelligence);
				if (raisedFix > normalFix)
				{
					rate += raisedFix - normalFix;
				}
			}
			// Last step, so a target holding 60 on castle terrain ends at -50 regardless of every
			// bonus above.
			if (targetGeneral.AdaptSkill(60) && target.Terrain == TerrainType.Castle)
			{
				rate = -50;
			}
		}

		/// <summary>
		/// 战斗计策消耗的行动点
		/// </summary>
		/// <param name="caster"></param>
		/// <param name="strategy"></param>
		/// <param name="cost"></param>
		/// <returns></returns>
		public static int ApplyBattleStrategyCost(BattleArmy caster, BattleStrategy strategy, int cost)
		{
			var casterGeneral = caster.General.Data;
			// Reductions run in order: 20% off, a chance of a free cast, half off for Fire, then
			// one point off. Example: cost 10 with 34 and 70 becomes 8, then 7.
			if (casterGeneral.AdaptSkill(34))
			{
				cost = GameMath.UpdateByPercent(cost, -20);
			}
			// The free-cast roll needs enough action points for the already reduced cost; its
			// chance is intelligence / 3 out of 100, so 60 intelligence gives 20.
			if (casterGeneral.AdaptSkill(22) && caster.ActionPoint >= cost && GameMath.Rate(caster.General.Intelligence / 3, 100))
			{
				cost = 0;
			}
			if (casterGeneral.AdaptSkill(321) && strategy == BattleStrategy.Fire)
			{
				cost = GameMath.UpdateByPercent(cost, -50);
			}
			// Skill 70 never takes a positive cost below 1 and leaves a zero cost at 0.
			if (casterGeneral.AdaptSkill(70) && cost > 0)
			{
				cost = GameMath.Clamp(cost - 1, 1, 99999);
			}
			return cost;
		}

		/// <summary>
		/// 战斗计策是否可以使用
		/// </summary>
		/// <param name="caster"></param>
		/// <param name="target"></param>
		/// <param name="strategy"></param>
		/// <param name="roundFriends"></param>
		/// <param name="useable"></param>
		/// <returns></returns>
		public static bool ApplyBattleStrategyUsable(BattleArmy caster, BattleArmy target, BattleStrategy strategy, BattleArmy[] roundFriends, bool useable)
		{
			// Can only switch useable on, never off; the caller's value passes through when no
			// skill applies.
			var casterGeneral = caster.General.Data;
			var targetGeneral = target.General.Data;
			if (casterGeneral.AdaptSkill(37) && strategy == BattleStrategy.Chain)
			{
				// One round friend off castle terrain is enough for 37 to unlock Chain.
				if (roundFriends.Any(f => f.Terrain != TerrainType.Castle))
				{
					useable = true;
				}
			}
			if (casterGeneral.AdaptSkill(30) && strategy == BattleStrategy.False)
			{
				useable = true;
			}
			// Skill 65 needs an opposite-sex target and at least one round friend whose sex
			// differs from the caster's.
			if (casterGeneral.AdaptSkill(65) && strategy == BattleStrategy.Together && targetGeneral.Sex != casterGeneral.Sex && roundFriends.Any(f => f.General.Data.Sex != casterGeneral.Sex))
			{
				useable = true;
			}
			return useable;
		}

		/// <summary>
		/// 战斗计策施展后
		/// </summary>
		/// <param name="caster"></param>
		/// <param name="target"></param>
		/// <param name="strategy"></param>
		/// <param name="success"></param>
		public static void ApplyBattleStrategySuccess(BattleArmy caster, BattleArmy target, BattleStrategy strategy, ref bool success)
		{
			var casterWrap = caster.General;
			var targetWrap = target.General;
			// Each failed cast raises the intelligence of the self buff that AddBuff returns for
			// source 39 by 1.
			if (casterWrap.Data.AdaptSkill(39) && !success)
			{
				var buff = casterWrap.AddBuff(casterWrap.Data.Id, BuffSource.Skill, 39, BuffType.Self);
				buff.Intelligence++;
			}
			if (casterWrap.Data.AdaptSkill(93))
			{
				if (success)
				{
					// A successful cast drains 5 stamina from the target but never leaves less
					// than 1.
					targetWrap.CurrentStamina = GameMath.Clamp(targetWrap.CurrentStamina - 5, 1, 99999);
				}
			}
			if (casterWrap.Data.AdaptSkill(64))
			{
				// A 30% roll on a successful False against a non-leader adds debuff 64; no stat
				// fields are set on it here.
				if (success && strategy == BattleStrategy.False && !target.IsLeader && GameMath.Rate(30, 100))
				{
					targetWrap.AddBuff(casterWrap.Data.Id, BuffSource.Skill, 64, BuffType.Debuff);
				}
			}
		}

		/// <summary>
		/// 战斗计策施展距离
		/// </summary>
		/// <param name="caster"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public static int ApplyBattleStrategyCastRange(BattleArmy caster, int range)
		{
			var generalWrap = caster.General;
			var casterGenerals = caster.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
			if (generalWrap.Data.AdaptSkill(4))
			{
				range++;
			}
			General friend;
			// Only the first corps general holding 300 counts, and the bonus applies when its army
			// is within the skill's R range of the caster; the holder can be the caster itself.
			if (casterGenerals.AdaptSkill(300, out friend))
			{
				var skill = GameData.GetSkillById(300);
				var friendArmy = caster.Corps.GetArmyByGeneralId(friend.Id);
				if (Point.Range(friendArmy.Location, caster.Location) <= skill.GetRange())
				{
					range++;
				}
			}
			return range;
		}

		/// <summary>
		/// 施展战斗计策时
		/// </summary>
		/// <param name="caster"></param>
		/// <param name="target"></param>
		/// <param name="strategy"></param>
		/// <param name="damages"></param>
		public static void ApplyBattleStrategyDamage(BattleArmy caster, BattleArmy target, BattleStrategy strategy, IEnumerable<BattleStrategyDamage> damages)
		{
			var casterGeneral = caster.General.Data;
			var casterGenerals = caster.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
			var targetGeneral = target.General.Data;
			var targetGenerals = target.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();

			// Damage entries are changed in place; mainDamage is the first entry flagged as the
			// main target, or null.
			var mainDamage = damages.FirstOrDefault(d => d.IsMainTarget);
			// 火计
			if (casterGeneral.AdaptSkill(13))
			{
				// Multipliers run in sequence and compound: with 13, a Fire loss of 100 becomes
				// 200, a caster corps with 33 raises it to 240, and a target corps with 301 later
				// halves that to 120.
				if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.FireArrow || strategy == BattleStrategy.Flame)
				{
					foreach (var d in damages)
					{
						if (d.ArmyReduce > 0)
						{
							d.ArmyReduce *= 2;
						}
						if (d.FoodReduce > 0)
						{
							d.FoodReduce *= 2;
						}
					}
				}
			}
			// 烈火
			if (damages.Sum(d => d.ArmyReduce) > 0 && mainDamage != null)
			{
				if (targetGeneral.AdaptSkill(14))
				{
					mainDamage.SelfArmyReduce += GameMath.Rand(90, 100);
				}
				else if (targetGenerals.AdaptSkill(14))
				{
					mainDamage.SelfArmyReduce += GameMath.Rand(40, 50);
				}
			}
			// 分身
			if (casterGenerals.AdaptSkill(33))
			{
				foreach (var d in damages)
				{
					if (d.ArmyReduce > 0)
					{
						d.ArmyReduce = GameMath.UpdateByPercent(d.ArmyReduce, 20);
					}
					if (d.FoodReduce > 0)
					{
						d.FoodReduce = GameMath.UpdateByPercent(d.FoodReduce, 20);
					}
				}
			}
			// 混入
			if (casterGeneral.AdaptSkill(21))
			{
				foreach (var d in damages)
				{
					// Only entries where the caster's side loses nothing give back half the army
					// damage, rounded down; because 14 runs first, its main entry already has
					// SelfArmyReduce and is skipped.
					if (d.ArmyReduce > 0 && d.SelfArmyReduce <= 0)
					{
						d.SelfArmyRestore = d.ArmyReduce / 2;
					}
				}
			}
			// 奇兵
			if (casterGeneral.AdaptSkill(94))
			{
				foreach (var d in damages)
				{
					if (d.ArmyReduce > 0)
					{
						d.ArmyReduce = GameMath.UpdateByPercent(d.ArmyReduce, 30);
					}
					if (d.FoodReduce > 0)
					{
						d.FoodReduce = GameMath.UpdateByPercent(d.FoodReduce, 30);
					}
					// Stop durations grow only when already positive, so strategies that do not
					// stop gain nothing.
					if (d.StopTurn > 0)
					{
						d.StopTurn++;
					}
				}
			}
			// 防火
			if (targetGenerals.AdaptSkill(301))
			{
				if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.Flame || strategy == BattleStrategy.FireArrow)
				{
					foreach (var d in damages)
					{
						if (d.ArmyReduce > 0)
						{
							d.ArmyReduce /= 2;
						}
						if (d.FoodReduce > 0)
						{
							d.FoodReduce /= 2;
						}
					}
				}
			}
			// 结界
			if (targetGenerals.AdaptSkill(202))
			{
				foreach (var d in damages)
				{
					if (d.ArmyReduce > 0)
					{
						d.ArmyReduce = GameMath.UpdateByPercent(d.ArmyReduce, -30);
					}
					if (d.FoodReduce > 0)
					{
						d.FoodReduce = GameMath.UpdateByPercent(d.FoodReduce, -30);
					}
					if (d.StaminaReduce > 0)
					{
						d.StaminaReduce = GameMath.UpdateByPercent(d.StaminaReduce, -30);
					}
				}
			}
			// 计中计
			if (casterGeneral.AdaptSkill(320) && strategy == BattleStrategy.False)
			{
				// Adds two more stop turns on False; with 94 as well, a 1-turn stop becomes 4.
				foreach (var damage in damages)
				{
					if (damage.StopTurn > 0)
					{
						damage.StopTurn += 2;
					}
				}
			}
			// Receiver checks run last: 108 doubles Fire and Flame army loss after every reduction
			// above, and 40 clears any stop on that receiver, including turns added by 94 and 320.
			foreach (var damage in damages)
			{
				// 水军营
				if (damage.Reciever.General.Data.AdaptSkill(108))
				{
					if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.Flame)
					{
						if (damage.ArmyReduce > 0)
						{
							damage.ArmyReduce *= 2;
						}
					}
				}
				if (damage.Reciever.General.Data.AdaptSkill(40))
				{
					if (damage.StopTurn > 0)
					{
						damage.StopTurn = 0;
					}
				}
			}
		}

		/// <summary>
		/// 战斗回合开始，包括进攻方及防守方
		/// </summary>
		/// <param name="currentCorps"></param>
		public static void ApplyBattleTurnStart(BattleCorps currentCorps)
		{
			var actives = currentCorps.ActiveArmies.Select(a => a.General).ToArray();
			var activeGenerals = actives.Select(g => g.Data).ToArray();
			var opponents = currentCorps.OppenontCorps.ActiveArmies.Select(g => g.General).ToArray();
			var leader = currentCorps.Leader;
			General general;
			foreach (var army in currentCorps.ActiveArmies)
			{
				var generalWrap = army.General;
				var armyGeneral = generalWrap.Data;
				// 谋略
				if (armyGeneral.AdaptSkill(15) && currentCorps.Battle.Date > 0)
				{
					// Skill 15 is skipped while Battle.Date is 0; otherwise each active ally
					// within its R range, the holder included, gains 1 intelligence on buff 15.
					var skill = GameData.GetSkillById(15);
					foreach (var ac in currentCorps.ActiveArmies)
					{
						if (Point.Range(ac.Location, army.Location) <= skill.GetRange())
						{
							var buff = ac.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 15, BuffType.Buff);
							buff.Intelligence++;
						}
					}
				}
				// 唯我独尊
				if (armyGeneral.AdaptSkill(113))
				{
					var buff = generalWrap.AddBuff(armyGeneral.Id, BuffSource.Skill, 113, BuffType.Self);
					// Rand(50, 200) - 100 gives a percent from -50 to 100 of base intelligence.
					// Example: intelligence 80 and a roll of 150 set +40, and a roll of 50 sets
					// -40.
					buff.Intelligence = armyGeneral.Intelligence * (GameMath.Rand(50, 200) - 100) / 100;
				}
				// 无双
				if (armyGeneral.AdaptSkill(27))
				{
					// Recomputed every turn: the holder may attack off castle terrain, or inside a
					// castle only when it is the corps' last active army.
					army.CanAttack = army.Terrain != TerrainType.Castle || currentCorps.ActiveArmies.Length == 1;
				}
				// 乱舞
				if (armyGeneral.AdaptSkill(115))
				{
					var skill = GameData.GetSkillById(115);
					// Targets only opposite-sex opponents within range that are not on castle
					// terrain.
					var targets = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange() && a.General.Data.Sex != generalWrap.Data.Sex && a.Terrain != TerrainType.Castle);
					foreach (var target in targets)
					{
						var buff = target.General.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 115, BuffType.Debuff);
						buff.Intelligence -= 2;
					}
				}
				// 起舞
				if (armyGeneral.AdaptSkill(116))
				{
					var skill = GameData.GetSkillById(116);
					var targets = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange() && a.General.Data.Sex != generalWrap.Data.Sex && a.Terrain != TerrainType.Castle);
					foreach (var target in targets)
					{
						var buff = target.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 116, BuffType.Debuff);
						buff.Force -= 2;
					}
				}
				// 心乱舞
				if (armyGeneral.AdaptSkill(117))
				{
					var skill = GameData.GetSkillById(117);
					var targets = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange() && a.General.Data.Sex != armyGeneral.Sex && a.Terrain != TerrainType.Castle);
					foreach (var target in targets)
					{
						var buff = target.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 117, BuffType.Debuff);
						buff.Intelligence = -10;
					}
				}
				// 绕乱狂
				if (armyGeneral.AdaptSkill(118))
				{
					var skill = GameData.GetSkillById(118);
					// Each opponent in range gets -5 intelligence and the holder gets +5 per
					// opponent, so three in range give +15; ApplyBattleTurnEnd clears debuffs on
					// opponents that leave range.
					var targets = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()).ToList();
					targets.ForEach(a =>
					{
						var buff = a.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 118, BuffType.Debuff);
						buff.Intelligence = -5;
					});
					var selfBuff = army.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 118, BuffType.Buff);
					selfBuff.Intelligence = targets.Count * 5;
				}
				// 公孙莲
				if (armyGeneral.AdaptSkill(119))
				{
					var skill = GameData.GetSkillById(119);
					var targets = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange() && a.General.Data.Sex != armyGeneral.Sex).ToList();
					targets.ForEach(a =>
					{
						var buff = a.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 119, BuffType.Debuff);
						buff.Force = -10;
						buff.Morality = 10;
					});
				}
				// 顾剣影
				if (armyGeneral.AdaptSkill(120))
				{
					var skill = GameData.GetSkillById(120);
					// Debuff 120 carries no stats; ApplyBattleMoveActionPoint checks for it and
					// adds 2 per step.
					var targets = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()).ToList();
					targets.ForEach(a =>
					{
						a.General.AddBuff(armyGeneral.Id, BuffSource.Skill, 120, BuffType.Debuff);
					});
				}
				// 大子
				if (armyGeneral.AdaptSkill(90))
				{
					var skill = GameData.GetSkillById(90);
					// Source: opponents off castle terrain ordered by 1000 per step minus army, so
					// the nearest comes first and the larger army breaks ties. Target: allies
					// below the cap ordered by army minus 1000 per step, so a farther ally ranks
					// first and the smaller army breaks ties at equal distance.
					var from = currentCorps.OppenontCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange() && a.Terrain != TerrainType.Castle).OrderBy(a => Point.Range(a.Location, army.Location) * 1000 - a.General.Army).FirstOrDefault();
					var to = currentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange() && a.General.Army < GameParams.GENERAL_MAX_ARMY).OrderBy(a => a.General.Army - Point.Range(a.Location, army.Location) * 1000).FirstOrDefault();
					if (from != null && to != null)
					{
						// Moves at most 100 soldiers, limited by what the source has and by the
						// room below GENERAL_MAX_ARMY. Example: source 60 and a target 50 below
						// the cap move 50.
						var amount = GameMath.Min(100, from.General.Army, GameParams.GENERAL_MAX_ARMY - to.General.Army);
						from.General.Army -= amount;
						to.General.Army += amount;
					}
				}
				// 如风如林如火如山
				if (armyGeneral.AdaptSkill(92) && army.IsLeader)
				{
					// Only the leader's holding of 92 counts; every active ally gets +2 force,
					// intelligence and morality.
					foreach (var active in actives)
					{
						var buff = active.AddBuff(armyGeneral.Id, BuffSource.Skill, 92, BuffType.Buff, true);
						buff.Force = 2;
						buff.Intelligence = 2;
						buff.Morality = 2;
					}
				}
				//earth day
				if (armyGeneral.AdaptSkill(126)) {
					// Full is called on the holder's wrapper at every turn start.
					generalWrap.Full();
				}
			}
			// 邓茂
			if (activeGenerals.AdaptSkill(19, out general))
			{
				// The corps-wide skills from here on run once per corps, driven only by the first
				// active general holding each.
				var armyDengMao = currentCorps.GetArmyByGeneralId(general.Id);
				var skill = GameData.GetSkillById(19);
				foreach (var ar in currentCorps.ActiveArmies)
				{
					if (Point.Range(armyDengMao.Location, ar.Location) <= skill.GetRange())
					{
						// Each army in range is refilled by up to 100 of its shortfall from
						// OriginalArmy when the corps' Gold covers City_RecruitFee for that
						// amount; an army that cannot be paid for gets nothing while later ones
						// may still be refilled.
						var restore = GameMath.Clamp(ar.OriginalArmy - ar.General.Army, 0, 100);
						var fee = CoreMethod.City_RecruitFee(restore);
						if (restore > 0 && currentCorps.Gold >= fee)
						{
							ar.General.Army += restore;
							currentCorps.Gold -= fee;
						}
					}
				}
			}
			// 妙才
			if (activeGenerals.AdaptSkill(303, out general))
			{
				var armyDengMao = currentCorps.GetArmyByGeneralId(general.Id);
				var skill = GameData.GetSkillById(303);
				foreach (var ar in currentCorps.ActiveArmies)
				{
					if (Point.Range(armyDengMao.Location, ar.Location) <= skill.GetRange())
					{
						// Same refill as for 19 with a cap of 30 soldiers per army.
						var restore = GameMath.Clamp(ar.OriginalArmy - ar.General.Army, 0, 30);
						var fee = CoreMethod.City_RecruitFee(restore);
						if (restore > 0 && currentCorps.Gold >= fee)
						{
							ar.General.Army += restore;
							currentCorps.Gold -= fee;
						}
					}
				}
			}
			// 诱敌
			if (activeGenerals.AdaptSkill(110, out general))
			{
				foreach (var o in opponents)
				{
					var buff = o.AddBuff(general.Id, BuffSource.Skill, 110, BuffType.Debuff);
					buff.Force--;
				}
			}
			// 振奋
			if (activeGenerals.AdaptSkill(20, out general))
			{
				foreach (var active in actives)
				{
					var buff = active.AddBuff(general.Id, BuffSource.Skill, 20, BuffType.Buff);
					buff.Intelligence = 5;
				}
			}
			// 及墨
			if (activeGenerals.AdaptSkill(304, out general))
			{
				foreach (var active in actives)
				{
					var buff = active.AddBuff(general.Id, BuffSource.Skill, 304, BuffType.Buff);
					buff.Intelligence = 2;
				}
			}
			// 纵火
			if (activeGenerals.AdaptSkill(25, out general))
			{
				foreach (var o in opponents)
				{
					var buff = o.AddBuff(general.Id, BuffSource.Skill, 25, BuffType.Debuff);
					buff.Intelligence = -5;
				}
			}
			// 乱心
			if (activeGenerals.AdaptSkill(47, out general))
			{
				foreach (var o in opponents)
				{
					var buff = o.AddBuff(general.Id, BuffSource.Skill, 47, BuffType.Debuff);
					buff.Force = -5;
				}
			}
			// Each opponent gets a debuff with force set to -2 for skill 322.
			if (activeGenerals.AdaptSkill(322, out general))
			{
				foreach (var o in opponents)
				{
					var buff = o.AddBuff(general.Id, BuffSource.Skill, 322, BuffType.Debuff);
					buff.Force = -2;
				}
			}
			// 伪谋
			if (activeGenerals.AdaptSkill(306, out general))
			{
				foreach (var o in opponents)
				{
					var buff = o.AddBuff(general.Id, BuffSource.Skill, 306, BuffType.Debuff);
					buff.Intelligence = -2;
				}
			}
		}

		/// <summary>
		/// 战斗回合结束，包括进攻方及防守方
		/// </summary>
		/// <param name="currentCorps"></param>
		public static void ApplyBattleTurnEnd(BattleCorps currentCorps)
		{
			var opponents = currentCorps.OppenontCorps.ActiveArmies;
			var leader = currentCorps.Leader;
			foreach (var army in currentCorps.ActiveArmies)
			{
				var general = army.General.Data;

				// 诱导
				if (general.AdaptSkill(117))
				{
					// Skills 117 to 120 apply their debuffs at turn start; here opponents that
					// have moved beyond the R range lose them.
					ClearSkillOutOfRange(117, army, opponents);
				}
				// 味方
				if (general.AdaptSkill(118))
				{
					var clearCount = ClearSkillOutOfRange(118, army, opponents);
					// Lowers the intelligence of the buff AddBuff returns for source 118 with type
					// Debuff by 5 per cleared opponent, never below 0; turn start adds the
					// holder's own buff with type Buff.
					var buff = army.General.AddBuff(general.Id, BuffSource.Skill, 118, BuffType.Debuff);
					buff.Intelligence = GameMath.Clamp(buff.Intelligence - 5 * clearCount, 0, 99999);
				}
				// 魔军
				if (general.AdaptSkill(119))
				{
					ClearSkillOutOfRange(119, army, opponents);
				}
				// 凶杀
				if (general.AdaptSkill(120))
				{
					ClearSkillOutOfRange(120, army, opponents);
				}
				// 修罗
				if (general.AdaptSkill(123) && currentCorps.Battle.Turn > 0)
				{
					// Runs only when Battle.Turn is above 0; each opponent off castle terrain
					// loses 20 army.
					foreach (var o in opponents)
					{
						if (o.Terrain != TerrainType.Castle)
						{
							o.General.Army -= 20;
						}
					}
				}
				// 雷斩
				if (general.AdaptSkill(205) && currentCorps.Battle.Turn > 0)
				{
					// Casts Thunder at one random opponent off castle terrain through the normal
					// strategy path; nothing happens when RandomItem yields null.
					var target = GameMath.RandomItem(opponents.Where(a => a.Terrain != TerrainType.Castle));
					if (target != null)
					{
						var damages = BattleStrategyLogic.CalStrategyDamages(army, target, BattleStrategy.Thunder);
						BattleStrategyLogic.CastStrategy(army, damages, BattleStrategy.Thunder);
					}
				}
			}
		}

		/// <summary>
		/// Removes skillId's buffs from armies beyond the skill's R range of the caster and returns
		/// how many were removed; armies without the buff are not counted.
		/// </summary>
		private static int ClearSkillOutOfRange(short skillId, BattleArmy castArmy, BattleArmy[] affectArmies)
		{
			var skill = GameData.GetSkillById(skillId);
			var count = 0;
			foreach (var a in affectArmies)
			{
				if (Point.Range(a.Location, castArmy.Location) > skill.GetRange() && a.General.HasBuff(BuffSource.Skill, skillId))
				{
					a.General.ClearBuffBySourceId(BuffSource.Skill, skillId);
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// 延迟伤害造成一回合后
		/// </summary>
		/// <param name="delayDamage"></param>
		/// <param name="target"></param>
		public static void ApplyDelayStrategy(BattleDelayStrategy delayDamage, BattleArmy target)
		{
			var castGeneral = delayDamage.CastGeneral;
			//伏击
			if (castGeneral.AdaptSkill(38) && delayDamage.Strategy == BattleStrategy.Ambush)
			{
				// Doubles delayed damage only for Ambush cast by a holder of 38.
				delayDamage.Damage *= 2;
			}
		}

		/// <summary>
		/// 战斗开始
		/// </summary>
		/// <param name="battle"></param>
		public static void ApplyBattleStart(Battle battle)
		{
			// Start-of-battle buffs for every army, then the after-move hook with the army's own
			// location as the previous location, so range-based buffs exist before anyone moves.
			foreach (var army in battle.AllActiveArmies)
			{
				var generalWrap = army.General;
				var general = generalWrap.Data;
				if (general.AdaptSkill(50) && army.Corps.Side == BattleSide.Defence)
				{
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 50, BuffType.Self, true);
					buff.Force = 5;
					buff.Intelligence = 5;
				}
				if (general.AdaptSkill(200) && !army.IsLeader)
				{
					// A non-leader holding 200 gives both itself and its corps leader +4 force and
					// +4 intelligence.
					var generalLeader = army.Corps.Leader.General;
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 200, BuffType.Self, true);
					buff.Force = 4;
					buff.Intelligence = 4;
					var leaderBuff = generalLeader.AddBuff(general.Id, BuffSource.Skill, 200, BuffType.Buff, true);
					leaderBuff.Force = 4;
					leaderBuff.Intelligence = 4;
				}
				if (general.AdaptSkill(129))
				{
					foreach (var active in army.Corps.ActiveArmies)
					{
						var buff = active.General.AddBuff(general.Id, BuffSource.Skill, 129, BuffType.Self, true);
						buff.Force = 2;
						buff.Intelligence = 2;
						buff.Morality = 2;
					}
					foreach (var o in army.Corps.OppenontCorps.ActiveArmies)
					{
						var buff = o.General.AddBuff(general.Id, BuffSource.Skill, 129, BuffType.Debuff, true);
						buff.Force = -2;
						buff.Intelligence = -2;
						buff.Morality = -2;
					}
				}
				ApplyBattleArmySkillAfterMove(army, army.Location);
			}
			// Runs one turn start and end for each corps, attackers first, so turn-start buffs
			// exist from the outset; effects guarded by Date > 0 or Turn > 0 run here only if
			// those counters are already positive.
			ApplyBattleTurnStart(battle.AttackCorps);
			ApplyBattleTurnEnd(battle.AttackCorps);

			ApplyBattleTurnStart(battle.DefendCorps);
			ApplyBattleTurnEnd(battle.DefendCorps);
		}

		/// <summary>
		/// 战斗中某部队状态更改时影响技能效果
		/// </summary>
		/// <param name="currentArmy"></param>
		public static void ApplyBattleArmyStatusChange(BattleArmy currentArmy)
		{
			// When an army leaves Active status, every buff its general granted anywhere in the
			// battle is cleared. That removes its buff 91 from the leader, so the HasBuff test
			// then passes and the leader may attack again.
			if (currentArmy.Status != BattleArmyStatus.Active)
			{
				var leader = currentArmy.Corps.Leader;
				var general = currentArmy.General.Data;
				foreach (var army in currentArmy.Corps.Battle.AllActiveArmies)
				{
					army.General.ClearBuffByGeneral(general.Id);
				}
				//饮马
				if (general.AdaptSkill(91) && !leader.CanAttack &&
				 !leader.General.HasBuff(BuffSource.Skill, 91))
				{
					leader.CanAttack = true;
				}
			}
		}

		/// <summary>
		/// 战斗中某部队在移动时消耗行动点时影响消耗
		/// </summary>
		/// <param name="army"></param>
		/// <param name="terrain"></param>
		/// <param name="acountPoint"></param>
		public static void ApplyBattleMoveActionPoint(BattleArmy army, TerrainType terrain, ref int acountPoint)
		{
			// Reductions keep at least 1 point per step, so forest cost 3 with 26 becomes 2 and
			// cost 1 stays 1.
			var general = army.General.Data;
			// 斥候
			if (general.AdaptSkill(56) && terrain == TerrainType.Plain)
			{
				acountPoint = GameMath.Clamp(acountPoint - 1, 1, 99999);
			}
			//森林、山地移动消耗-1
			if (general.AdaptSkill(26) || general.AdaptSkill(79))
			{
				if (terrain == TerrainType.Forest || terrain == TerrainType.Mounain)
				{
					acountPoint = GameMath.Clamp(acountPoint - 1, 1, 99999);
				}
			}
			//河流移动消耗-1
			if (general.AdaptSkill(57) || general.AdaptSkill(108))
			{
				if (terrain == TerrainType.River)
				{
					acountPoint = GameMath.Clamp(acountPoint - 1, 1, 99999);
				}
			}
			//移动消耗按平原计算
			if (general.AdaptSkill(66) && terrain != TerrainType.NoWay)
			{
				// Replaces the whole result with the plain-terrain cost for this army type and
				// size, discarding the reductions above; the buff 120 penalty below still applies.
				acountPoint = CoreMethod.Battle_MoveActionPoint(army.General.Data.ArmyType, army.General.Army, TerrainType.Plain);
			}
			// 草纸人	+2	对方每移动一格+2行动点
			if (army.General.HasBuff(BuffSource.Skill, 120))
			{
				acountPoint += 2;//+2	对方每移动一格+2行动点
			}
		}

		/// <summary>
		/// 战斗中影响基本行动点
		/// </summary>
		/// <param name="corps"></param>
		/// <param name="point"></param>
		public static void ApplyBattleActionPoint(BattleCorps corps, ref short point)
		{
			// Any active general with 63 adds 20% to the corps' action points, cast back to short.
			var generals = corps.ActiveArmies.Select(a => a.General.Data).ToArray();
			//恶来	+20%
			if (generals.AdaptSkill(63))
			{
				point = (short)GameMath.UpdateByPercent(point, 20);
			}
		}

		/// <summary>
		/// 战斗中获取经验时影响闲置累积的经验
		/// </summary>
		/// <param name="army"></param>
		/// <returns></returns>
		public static int ApplyBattleArmyActivity(BattleArmy army)
		{
			var general = army.General.Data;
			// Starts from the general's Activity and adds 10 for skill 1 holders.
			var add = general.Activity;
			// 生存本能
			if (general.AdaptSkill(1))
			{
				add += 10;
			}
			return add;
		}

		/// <summary>
		/// 移动后某将军影响的其它将军技能
		/// </summary>
		/// <param name="army"></param>
		/// <param name="previousLocatioin"></param>
		public static void ApplyBattleArmySkillAfterMove(BattleArmy army, Point previousLocatioin)
		{
			var general = army.General.Data;
			var generalWraps = army.Corps.ActiveArmies.Select(a => a.General).ToArray();
			var activeGenerals = generalWraps.Select(g => g.Data).ToArray();
			General friend;
			//甘兴
			if (activeGenerals.AdaptSkill(201, out friend))
			{
				// Only the first holder of 201 counts: an army within its R range gets +2 force
				// and intelligence, and one outside loses its buff 201.
				var friendArmy = army.Corps.GetArmyByGeneralId(friend.Id);
				var skill = GameData.GetSkillById(201);
				if (Point.Range(army.Location, friendArmy.Location) <= skill.GetRange())
				{
					var buff = army.General.AddBuff(friend.Id, BuffSource.Skill, 201, BuffType.Buff);
					buff.Intelligence = 2;
					buff.Force = 2;
				}
				else
				{
					army.General.ClearBuffBySourceId(BuffSource.Skill, 201);
				}
			}
			//一骑当千
			friend = general;
			// Two cases: a non-leader holder moves, or the leader moves and the first 91 holder is
			// another general. Within that holder's range the leader loses CanAttack and gets buff
			// 91; out of range, the holder's buffs on the leader are cleared and attacking is
			// allowed again, but only when buff 91 caused the lock.
			if (general.AdaptSkill(91) && !army.IsLeader
					|| (army.IsLeader && activeGenerals.AdaptSkill(91, out friend) && general != friend))
			{
				var skill = GameData.GetSkillById(91);
				var lead = army.Corps.Leader;
				var friendArmy = army.Corps.GetArmyByGeneralId(friend.Id);
				var inRange = Point.Range(lead.Location, friendArmy.Location) <= skill.GetRange();
				if (inRange && lead.CanAttack)
				{
					lead.CanAttack = false;
					lead.General.AddBuff(friend.Id, BuffSource.Skill, 91, BuffType.Buff);
				}
				else if (!inRange && !lead.CanAttack && lead.General.HasBuff(BuffSource.Skill, 91))
				{
					lead.General.ClearBuffByGeneral(friend.Id);
					lead.CanAttack = true;
				}
			}
		}

		/// <summary>
		/// 战斗中将军是否能适应其它种类兵种
		/// </summary>
		/// <param name="generalWrap"></param>
		/// <param name="weaponType"></param>
		/// <returns></returns>
		public static bool ApplyGeneralAdaptWeapon(GeneralWrapper generalWrap, EquipmentType weaponType)
		{
			var general = generalWrap.Data;
			// Skill 207 accepts any weapon type whatever EquipmentAdaptions holds.
			var isMatch = general.EquipmentAdaptions.Contains(weaponType);
			//人马一体	此ID的武将适应所有兵种装备
			if (general.AdaptSkill(207))
			{
				isMatch = true;
			}
			return isMatch;
		}
	}
}
