/*
 * Skill hooks for a one-on-one duel. At the start, buffs and per-command rate changes are applied
 * to both generals. Each turn adjusts action order, stats and rates from stamina totals, the end
 * rewards the winner, and damage calculation alters damage and return damage. ApplyDuelStart must
 * run first because it clears the once-per-duel record that ApplyDuelDamage uses. ApplyDuelTurn
 * compares stamina with values saved in static fields on the previous turn, so only one duel at a
 * time is tracked.
 */
using System;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
	public static partial class SkillLogic
	{
		/// <summary>
		/// Sum of both generals' current stamina saved at the end of the last ApplyDuelTurn; a
		/// lower sum now means damage was dealt in between.
		/// </summary>
		private static int _duelTotalStamina;

		/// <summary>
		/// 将军单挑开始事件中，影响单挑初始属性及战斗表现，方法中调用AddBuff方法
		/// </summary>
		/// <param name="duel"></param>
		public static void ApplyDuelStart(Duel duel)
		{
			// Lets each general use skill 48 again in a new duel; the stamina fields are not
			// reset, and ApplyDuelTurn reads them only after turn 1.
			_duelUsedSkillGenerals.Clear();
			foreach (var dg in duel.AllGenerals)
			{
				var attackerWrap = dg.General;
				var attacker = attackerWrap.Data;
				var defenderWrap = duel.GetGeneralBySide(Duel.GetOpponentSide(dg.Side)).General;
				//刺虎 添加Buff
				if (attacker.AdaptSkill(51) && !attackerWrap.HasBuff(BuffSource.Skill, 51))
				{
					// The HasBuff checks stop a start buff from being added again when the wrapper
					// already carries it.
					var buff = attackerWrap.AddBuff(attacker.Id, BuffSource.Skill, 51, BuffType.Self);
					buff.Force = 20;
				}
				//单挑武力下降 添加Buff
				if (attacker.AdaptSkill(85) && !defenderWrap.HasBuff(BuffSource.Skill, 85))
				{
					var buff = defenderWrap.AddBuff(attacker.Id, BuffSource.Skill, 85, BuffType.Debuff);
					buff.Force -= 8;
				}
				//巾帼无双: 异性武将单挑时，目标武力下降
				if (attacker.AdaptSkill(102) && defenderWrap.Data.Sex != attackerWrap.Data.Sex && !attackerWrap.HasBuff(BuffSource.Skill, 102))
				{
					var buff = attackerWrap.AddBuff(attacker.Id, BuffSource.Skill, 102, BuffType.Self);
					// Lifts own force to the defender's plus 20, or adds nothing if already there.
					// Example: defender 70 and attacker base 80 give +10.
					buff.Force = GameMath.Clamp(defenderWrap.Force + 20 - attacker.Force, 0, 99999);
				}
				//呆愚,智力，武力，忠诚下降
				if (attacker.AdaptSkill(104) && !defenderWrap.HasBuff(BuffSource.Skill, 104))
				{
					var buff = defenderWrap.AddBuff(attacker.Id, BuffSource.Skill, 104, BuffType.Debuff);
					buff.Force = -5;
					buff.Intelligence = -5;
					buff.Morality = -5;
					buff.Loyal = -5;
				}
				// 单挑武力需超过对方/每超1点，对方武力下降1
				if (attacker.AdaptSkill(107) && attackerWrap.Force > defenderWrap.Force && !defenderWrap.HasBuff(BuffSource.Skill, 107))
				{
					var buff = defenderWrap.AddBuff(attacker.Id, BuffSource.Skill, 107, BuffType.Debuff);
					// The debuff is the defender's base force minus the attacker's current force,
					// always negative here. Example: 75 against 90 gives -15.
					buff.Force = defenderWrap.Data.Force - attackerWrap.Force;
				}
				//若武力低于对方，单挑武力+1/每低于对方1点
				if (attacker.AdaptSkill(109) && attackerWrap.Force < defenderWrap.Force && !attackerWrap.HasBuff(BuffSource.Skill, 109))
				{
					var buff = attackerWrap.AddBuff(attacker.Id, BuffSource.Skill, 109, BuffType.Self);
					// Adds the gap to the stronger defender: a base of 70 against 85 gains 15.
					buff.Force = defenderWrap.Force - attackerWrap.Data.Force;
				}
				//武力、智力、魅力需超过对方/每超1点，武力、智力、魅力增加1
				if (attacker.AdaptSkill(112) && !attackerWrap.HasBuff(BuffSource.Skill, 112))
				{
					var buff = attackerWrap.AddBuff(attacker.Id, BuffSource.Skill, 112, BuffType.Self);
					// Each stat gets the opponent's current value plus 20 minus the holder's base,
					// which is negative when the holder leads by more than 20.
					buff.Force = defenderWrap.Force - attackerWrap.Data.Force + 20;
					buff.Intelligence = defenderWrap.Intelligence - attackerWrap.Data.Intelligence + 20;
					buff.Morality = defenderWrap.Morality - attackerWrap.Data.Morality + 20;
				}
				//街亭
				if (attacker.AdaptSkill(72))
				{
					var buff = attackerWrap.AddBuff(attacker.Id, BuffSource.Skill, 72, BuffType.Self);
					buff.Force = 10;
				}
				// 胆勇
				if (attacker.AdaptSkill(11))
				{
					// These rate changes touch every command's entry; skill 55 touches only
					// Ctritical.
					foreach (var damageRate in dg.CommandDamageRate.Values)
					{
						damageRate.AttackRate += 50;
					}
				}
				// 绝命精通
				if (attacker.AdaptSkill(54))
				{
					foreach (var damageRate in dg.CommandDamageRate.Values)
					{
						damageRate.AttackHitRate += 15;
					}
				}
				// 见切
				if (attacker.AdaptSkill(55))
				{
					dg.CommandDamageRate[DuelCommand.Ctritical].AttackHitRate += 20;
				}
				// 一骑打
				if (attacker.AdaptSkill(84))
				{
					foreach (var damageRate in dg.CommandDamageRate.Values)
					{
						damageRate.DefenceHitRate += 20;
						damageRate.AttackRate += 50;//攻击伤害率
						damageRate.DefenceRate -= 50;//防守伤害率
					}
				}
				// 将帅无双
				if (attacker.AdaptSkill(100))
				{
					// The bonus is 10 plus the force lead, clamped to 10 through 40: 95 against 80
					// adds 25 to both attack and defence rates.
					var add = GameMath.Clamp(10 + attackerWrap.Force - defenderWrap.Force, 10, 40);
					foreach (var damageRate in dg.CommandDamageRate.Values)
					{
						damageRate.AttackRate += add;
						damageRate.DefenceRate += add;
					}
				}
				//衔枚 命中率与闪避率上升
				if (attacker.AdaptSkill(207))
				{
					foreach (var damageRate in dg.CommandDamageRate.Values)
					{
						damageRate.AttackHitRate += 20;
						damageRate.DodgeRate += 20;
					}
				}
			}
		}

		/// <summary>
		/// 单挑回合开始，影响每回合单挑细节
		/// </summary>
		/// <param name="duel"></param>
		public static void ApplyDuelTurn(Duel duel)
		{
			//累计回合士兵数
			var totalStamina = duel.AllGenerals.Sum(g => g.General.CurrentStamina);
			foreach (var dg in duel.AllGenerals)
			{
				var generalWrap = dg.General;
				var opponentGeneralWrap = dg.OpponentGeneral.General;
				//勇战
				if (generalWrap.Data.AdaptSkill(52) && duel.Turn == 1)
				{
					// On turn 1 a holder of 52 takes the first action; if both hold it, the later
					// one in AllGenerals wins.
					duel.CurrentActionSide = dg.Side;
				}
				//奇技 获得一次额外行动机会
				if (generalWrap.Data.AdaptSkill(74))
				{
					// Adds 8 action points, then has the duel judge again which side acts.
					dg.ActionPoint += 8; // 如果调整每回合基本行动点 此处需要调整
					duel.JudgeAttackSide();
				}
				//猛攻
				if (generalWrap.Data.AdaptSkill(46) && duel.Turn > 1 && totalStamina < _duelTotalStamina)
				{
					// Both 46 and 75 trigger after turn 1 whenever total stamina has fallen since
					// the value saved on the previous turn.
					var buff = opponentGeneralWrap.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 46, BuffType.Debuff);
					buff.Force--;
				}
				//乱突
				if (generalWrap.Data.AdaptSkill(75) && duel.Turn > 1 && totalStamina < _duelTotalStamina)
				{
					var buff = generalWrap.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 75, BuffType.Buff);
					buff.Force += 2;
				}
				//回天：浴血专用
				if (generalWrap.Data.AdaptSkill(77))
				{
					// The side enum minus 1 gives slot 0 or 1 in _duelSideStaminas.
					var side = GameMath.Clamp((int)dg.Side - 1, 0, 1);
					var current = generalWrap.CurrentStamina;
					var half = generalWrap.Stamina / 2;
					// Triggers when the holder is below half its maximum: on turn 1 if already
					// below, later only on the turn it crosses, since the saved value must be at
					// half or more. Example: maximum 100, then 55 and 40 triggers once, adding 30
					// to attack and defence rates for every command.
					if (((duel.Turn == 1) && (current < half)) || ((duel.Turn > 1) && (_duelSideStaminas[side] >= half) && (current < half)))
					{
						for (var command = DuelCommand.Attack; command <= DuelCommand.Ctritical; command++)
						{
							var rate = dg.CommandDamageRate[command];
							rate.AttackRate += 30;
							rate.DefenceRate += 30;
						}
					}
					_duelSideStaminas[side] = current;
				}
			}
			//累计保存会合士兵数
			_duelTotalStamina = totalStamina;
		}

		/// <summary>
		/// 单挑结束 
		/// </summary>
		/// <param name="duel"></param>
		public static void ApplyDuelEnd(Duel duel)
		{
			var winnerWrap = duel.Winner.General;
			//无想
			if (winnerWrap.Data.AdaptSkill(78))
			{
				// The winner with 78 gains 5 force.
				var buff = duel.Winner.General.AddBuff(winnerWrap.Data.Id, BuffSource.Skill, 78, BuffType.Self, true);
				buff.Force += 5;

			}
		}

		/// <summary>
		/// 单挑伤害计算
		/// </summary>
		/// <param name="attacker"></param>
		/// <param name="defender"></param>
		/// <param name="command"></param>
		/// <param name="damage"></param>
		/// <param name="returnDamage"></param>
		public static void ApplyDuelDamage(DuelGeneral attacker, DuelGeneral defender, DuelCommand command, ref int damage, ref int returnDamage)
		{
			var attackerGeneral = attacker.General.Data;
			var defenderGeneral = defender.General.Data;
			//死斗 反伤减少
			if (attackerGeneral.AdaptSkill(88))
			{
				// Return damage drops by 15% of the damage, truncated: damage 40 cuts 6.
				returnDamage -= GameMath.Int(damage * 0.15f);
			}
			//最后一搏 兵力将要减至0时，强制兵力减半；且兵力不会减至0
			if (defenderGeneral.AdaptSkill(48) && !_duelUsedSkillGenerals.Contains(defenderGeneral) && defender.General.CurrentStamina - damage <= 0)
			{
				// A lethal hit on a holder of 48 is cancelled and stamina is set to half the
				// maximum, once per general per duel.
				damage = 0;
				defender.General.CurrentStamina = defender.General.Stamina / 2;
				_duelUsedSkillGenerals.Add(defenderGeneral);
			}
			//背水
			if (attackerGeneral.AdaptSkill(305) && command != DuelCommand.Ctritical && GameMath.Rate(damage / 2, 100))
			{
				// A non-critical hit has a damage / 2 percent chance to equal the defender's
				// remaining stamina; damage 40 gives 20, and damage zeroed by 48 gives no chance.
				damage = defender.General.CurrentStamina;
			}
		}
	}
}
