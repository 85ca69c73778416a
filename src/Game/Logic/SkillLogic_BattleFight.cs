/*
 * Skill hooks for the fight between two FightArmies: start-of-fight buffs and unit damage rates,
 * per-hit damage and return damage, unit counts, action counts, ranges, advance rates, strategy
 * points and costs, flee rates, sprite names and end-of-fight effects. ApplyFighStart resets the
 * per-side kill tallies through Init. ApplyFightDamage and ApplyFightTurn keep running totals in
 * static fields between calls, so each fight must finish its hooks before another starts. Most
 * methods take a value from the caller and return or write back the adjusted one.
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
		/// Total unit amount recorded at the last ApplyFightTurn run by a holder of 46.
		/// </summary>
		private static int _fightTotalAmount;

		/// <summary>
		/// Puts both sides back to 0; ApplyFightDamage reads the dictionary by side and needs both
		/// keys present.
		/// </summary>
		private static void Init()
		{
			_fightKillArmy.Clear();
			_fightKillArmy.Add(FightSide.Attacker, 0);
			_fightKillArmy.Add(FightSide.Defender, 0);
		}

		/// <summary>
		/// 白兵开始影响将军白兵属性
		/// </summary>
		/// <param name="fight"></param>
		public static void ApplyFighStart(Fight fight)
		{
			Init();
			foreach (var army in fight.Armies)
			{
				// Generals of the whole battle corps behind this fight army, used for the
				// corps-wide skill 106.
				var generals = army.BattleArmy.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
				var generalWrap = army.General;
				var general = generalWrap.Data;
				var oppnentGeneralWrap = army.OpponentArmy.General;
				//刺虎
				if (general.AdaptSkill(51))
				{
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 51, BuffType.Self);
					buff.Force = 20;
				}
				//单挑武力下降
				if (general.AdaptSkill(85))
				{
					var buff = oppnentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 85, BuffType.Debuff);
					buff.Force -= 8;
				}
				//巾帼无双: 异性武将单挑时，目标武力下降
				if (general.AdaptSkill(102) && oppnentGeneralWrap.Data.Sex != generalWrap.Data.Sex)
				{
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 102, BuffType.Self);
					buff.Force = GameMath.Clamp(oppnentGeneralWrap.Force + 20 - general.Force, 0, 99999);
				}
				//呆愚,智力，武力，忠诚下降
				if (general.AdaptSkill(104))
				{
					var buff = oppnentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 104, BuffType.Debuff);
					buff.Force = -5;
					buff.Intelligence = -5;
					buff.Morality = -5;
					buff.Loyal = -5;
				}
				//威压
				if (general.AdaptSkill(107) && generalWrap.Force > oppnentGeneralWrap.Force)
				{
					var buff = oppnentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 107, BuffType.Debuff);
					buff.Force = oppnentGeneralWrap.Data.Force - generalWrap.Force;
				}
				//若武力低于对方，白兵武力+1/每低于对方1点
				if (general.AdaptSkill(109) && generalWrap.Force < oppnentGeneralWrap.Force)
				{
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 109, BuffType.Self);
					buff.Force = oppnentGeneralWrap.Force - generalWrap.Data.Force;
				}
				//武力、智力、魅力需超过对方/每超1点，武力、智力、魅力增加1
				if (general.AdaptSkill(112))
				{
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 112, BuffType.Self);
					buff.Force = oppnentGeneralWrap.Force - generalWrap.Data.Force + 20;
					buff.Intelligence = oppnentGeneralWrap.Intelligence - generalWrap.Data.Intelligence + 20;
					buff.Morality = oppnentGeneralWrap.Morality - generalWrap.Data.Morality + 20;
				}
				//胆勇
				if (general.AdaptSkill(11))
				{
					foreach (var damageRate in army.UnitDamageRate.Values)
					{
						damageRate.AttackRate += 50;
					}
				}
				//刺突
				if (general.AdaptSkill(73))
				{
					// Only the General unit's attack rate gets +100.
					army.UnitDamageRate[FightUnitType.General].AttackRate += 100;
				}
				//龙驱
				if (general.AdaptSkill(44))
				{
					army.UnitDamageRate[FightUnitType.Cavary].AttackValue += 5;
				}
				// 不动
				if (general.AdaptSkill(61))
				{
					foreach (var damageRate in army.UnitDamageRate.Values)
					{
						damageRate.DefenceRate += 50;
					}
				}
				//伯仁
				if (general.AdaptSkill(108))
				{
					foreach (var type in army.UnitDamageRate.Keys)
					{
						if (type != FightUnitType.General)
						{
							// Assigns rather than adds: every non-General unit's defence rate
							// becomes exactly 90.
							army.UnitDamageRate[type].DefenceRate = 90;
						}
					}
				}
				//扇动
				if (generals.AdaptSkill(106))
				{
					foreach (var damageRate in army.UnitDamageRate.Values)
					{
						damageRate.DodgeRate += 15;
					}
				}
				//休养
				if (general.AdaptSkill(80) && army.BattleArmy.LastFightGeneralId != army.OpponentArmy.General.Data.Id)
				{
					// Fully restored only when facing a general other than the one this battle
					// army last fought.
					generalWrap.Full();
				}
				//一骑打
				if (general.AdaptSkill(84))
				{
					var damageRate = army.UnitDamageRate[FightUnitType.General];
					damageRate.DefenceHitRate += 20;
					damageRate.AttackRate += 50;//攻击伤害率
					damageRate.DefenceRate -= 50;//防守伤害率
				}
				//乱击
				if (general.AdaptSkill(86) && army.CurrentFight.InCastle && army.Side == FightSide.Defender)
				{
					// Only the defender in a castle fight gains +50 attack and defence rates.
					foreach (var damageRate in army.UnitDamageRate.Values)
					{
						damageRate.DefenceRate += 50;
						damageRate.AttackRate += 50;//攻击伤害率
					}
				}
				// 将帅无双
				if (general.AdaptSkill(100))
				{
					// The bonus is 20 plus the force lead, clamped to 20 through 50: 90 against 85
					// gives 25.
					var add = GameMath.Clamp(20 + generalWrap.Force - oppnentGeneralWrap.Force, 20, 50);
					foreach (var damageRate in army.UnitDamageRate.Values)
					{
						damageRate.DefenceRate += add;
						damageRate.AttackRate += add;
					}
				}
				// 飞骑
				if (general.AdaptSkill(89))
				{
					// Lowers the opponent's defence rates, not this army's own.
					foreach (var damageRate in army.OpponentArmy.UnitDamageRate.Values)
					{
						damageRate.DefenceRate -= 50;
					}
				}
				// 神速
				if (general.AdaptSkill(95))
				{
					var cavalryRate = army.UnitDamageRate[FightUnitType.Cavary];
					cavalryRate.AttackValue += 5;
					cavalryRate.DefenceValue += 5;
				}
				// 踏破
				if (general.AdaptSkill(81))
				{
					var cavalryRate = army.UnitDamageRate[FightUnitType.Cavary];
					cavalryRate.AttackRate += 30;
				}
				//飞甲
				if (general.AdaptSkill(82))
				{
					var infantryRate = army.UnitDamageRate[FightUnitType.Infantry];
					infantryRate.DefenceRate += 50;
				}
			}

		}


		/// <summary>
		/// 白兵结束 
		/// </summary>
		/// <param name="fight"></param>
		public static void ApplyFighEnd(Fight fight)
		{
			foreach (var army in fight.Armies)
			{
				var general = army.General.Data;
				var opponentGeneralWrap = army.OpponentArmy.General;
				//武力下降
				if (general.AdaptSkill(105))
				{
					// Applies in field fights, or in a castle fight only for the defender; the
					// opponent loses 10 force and 10 intelligence.
					if (!fight.InCastle || army.Side == FightSide.Defender)
					{
						var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 105, BuffType.Debuff);
						buff.Force -= 10;
						buff.Intelligence -= 10;
					}
				}
				//奇技
				if (general.AdaptSkill(126))
				{
					// Restore is called on the holder's wrapper when the fight ends.
					army.General.Restore();
				}
			}
		}

		public static int ApplyFightDamage(FightUnit attacker, FightUnit defender, int damage)
		{
			var attackerGeneral = attacker.Army.General.Data;
			var defenderGeneral = defender.Army.General.Data;
			//火箭攻击时追加伤害
			if (defenderGeneral.AdaptSkill(108) && FightArmyLogic.HasStrategy(attacker.Army, FightStrategy.FireArrow))
			{
				// Against a holder of 108, an attacker with FireArrow adds the base damage less
				// 10% on top.
				damage += GameMath.UpdateByPercent(CoreMethod.Fight_GetBaseDamage(attacker, defender), -10);
			}
			//龙虎斗
			if (attackerGeneral.AdaptSkill(45))
			{
				// The percent bonus is 15% of the soldier deficit, clamped to 0 through 40 for
				// General units and 75 for others. Example: 800 against 1000 gives 30%, so damage
				// 50 becomes 65.
				int attackerCount = FightArmyLogic.GetArmyAmount(attacker.Army, false);
				int defenderCount = FightArmyLogic.GetArmyAmount(defender.Army, false);
				var add = GameMath.Clamp(GameMath.Int((defenderCount - attackerCount) * 0.15f), 0, attacker.Type == FightUnitType.General ? 40 : 75);
				damage = GameMath.UpdateByPercent(damage, add);
			}
			//龙虎斗
			if (defenderGeneral.AdaptSkill(45))
			{
				// The mirror case for a defending holder: its soldier deficit lowers the damage by
				// the same clamped percent.
				int attackerCount = FightArmyLogic.GetArmyAmount(attacker.Army, false);
				int defenderCount = FightArmyLogic.GetArmyAmount(defender.Army, false);
				var add = GameMath.Clamp(GameMath.Int((attackerCount - defenderCount) * 0.15f), 0, defender.Type == FightUnitType.General ? 40 : 75);
				damage = GameMath.UpdateByPercent(damage, -add);
			}
			//-30%	此ID的武将遭遇骑兵攻击时伤害-30%
			if (defenderGeneral.AdaptSkill(83) && attacker.Type == FightUnitType.Cavary)
			{
				damage = GameMath.UpdateByPercent(damage, -30);
			}
			if (attackerGeneral.AdaptSkill(83) && defender.Type == FightUnitType.Cavary)
			{
				// Skill 83 also works on attack: +30% damage against cavalry.
				damage = GameMath.UpdateByPercent(damage, 30);
			}
			//50%	此ID的武将骑兵的伤害+50%
			if (attackerGeneral.AdaptSkill(122) && attacker.Type == FightUnitType.Cavary)
			{
				damage = GameMath.UpdateByPercent(damage, 50);
			}
			// Every hit adds its final damage to the attacker side's tally, whether or not anyone
			// holds 98.
			int killArmy = _fightKillArmy[attacker.Army.Side];
			killArmy += damage;
			_fightKillArmy[attacker.Army.Side] = killArmy;
			//+1	每杀死200兵，武力增加1
			if (attackerGeneral.AdaptSkill(98))
			{
				var buff = attacker.Army.General.AddBuff(attackerGeneral.Id, BuffSource.Skill, 98, BuffType.Self, true);
				// Above 200, force rises by 1 and only the excess is kept, so 350 becomes 150;
				// exactly 200 does not count, and one hit gives at most one point.
				if (killArmy > 200)
				{
					buff.Force++;
					_fightKillArmy[attacker.Army.Side] = killArmy - 200;
				}
			}
			return damage;
		}

		public static int ApplyFightReturnDamage(FightUnit attacker, FightUnit defender, int damage, int returnDamage)
		{
			var attackerGeneral = attacker.Army.General.Data;
			var defenderGeneral = defender.Army.General.Data;
			//+50%	此ID的武将作为被攻击方时，反击伤害+50%
			if (defenderGeneral.AdaptSkill(71))
			{
				// A defender with 71 adds half the incoming damage, rounded down, to the return
				// damage.
				returnDamage += damage / 2;
			}
			//死斗 反伤减少
			if (attackerGeneral.AdaptSkill(88) && attacker.Type == FightUnitType.General)
			{
				// Applies only when the attacking unit is the General.
				returnDamage -= GameMath.Int(damage * 0.15f);
			}
			return returnDamage;
		}

		/// <summary>
		/// 影响白兵兵粮消耗
		/// </summary>
		/// <param name="generalWrap"></param>
		/// <param name="factor"></param>
		/// <returns></returns>
		public static int ApplyAmountFactor(GeneralWrapper generalWrap, int factor)
		{
			var general = generalWrap.Data;
			//此ID的武将用兵时的兵粮消耗按特殊公式计算，参考体力
			if (general.AdaptSkill(42))
			{
				// Replaces the caller's factor with one computed from the wrapper's Stamina.
				factor = CoreMethod.Army_AmountBaseFactor(generalWrap.Stamina);
			}
			return factor;
		}

		/// <summary>
		/// 出战士兵的可行动次数
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="actionAcount"></param>
		public static void ApplyFightUnitActionCount(FightUnit unit, ref int actionAcount)
		{
			var general = unit.Army.General.Data;
			//3	此ID的武将出战时主公行动次数3次
			if (general.AdaptSkill(41) && unit.Type == FightUnitType.General)
			{
				// Each match assigns a fixed count, so a later match replaces an earlier one for
				// the same unit type.
				actionAcount = 3;
			}
			//2	此ID的武将出战时弓兵行动次数2次
			if (general.AdaptSkill(16) && unit.Type == FightUnitType.Archer)
			{
				actionAcount = 2;
			}
			//2	此ID的武将出战时弓兵20%行动次数2次
			if (general.AdaptSkill(302) && unit.Type == FightUnitType.Archer && GameMath.Rate(20, 100))
			{
				// A fresh 20% roll on each call.
				actionAcount = 2;
			}
			//3	此ID的武将出战时骑兵隆起时行动次数3次
			if (general.AdaptSkill(44) && unit.Type == FightUnitType.Cavary && FightArmyLogic.HasStrategy(unit.Army, FightStrategy.Raise))
			{
				actionAcount = 3;
			}
			//2	此ID的武将出战时步兵隆起时行动次数2次(屯卫)
			if (general.AdaptSkill(82) && unit.Type == FightUnitType.Infantry && FightArmyLogic.HasStrategy(unit.Army, FightStrategy.Raise))
			{
				actionAcount = 2;
			}
		}

		/// <summary>
		/// 出战士兵的攻击距离
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="range"></param>
		public static void ApplyFightUnitAttackRange(FightUnit unit, ref int range)
		{
			var general = unit.Army.General.Data;
			//3	此ID的武将出战时弓兵攻击距离3
			if (general.AdaptSkill(16) && unit.Type == FightUnitType.Archer)
			{
				// Order decides: 16 sets archer range 3 and 49 then adds 1 in the field for 4,
				// while 81 with FireArrow forces 4 for every unit type.
				range = 3;
			}
			//4	此ID的武将出战时主公弓､远程攻击允许距离4
			if (general.AdaptSkill(43) && unit.Type == FightUnitType.General)
			{
				range = 4;
			}
			//+1	此ID的武将出战时弓兵在野战攻击距离+1
			if (general.AdaptSkill(49) && unit.Type == FightUnitType.Archer && !unit.Army.CurrentFight.InCastle)
			{
				range = range + 1;
			}
			if (general.AdaptSkill(81) && FightArmyLogic.HasStrategy(unit.Army, FightStrategy.FireArrow))
			{
				range = 4;
			}
		}

		/// <summary>
		/// AI逃跑判断修正
		/// </summary>
		/// <param name="generalWrap"></param>
		/// <returns></returns>
		public static int ApplyFightAIFleeFixRate(GeneralWrapper generalWrap)
		{
			var general = generalWrap.Data;
			var rate = 0;
			if (general.AdaptSkill(103))
			{
				// Returns 5 for holders of 103, otherwise 0.
				rate = 5;
			}
			return rate;
		}

		/// <summary>
		/// 战斗中某部队在对方军团溃灭时逃跑判断修前修正
		/// </summary>
		/// <param name="generalWrap"></param>
		/// <param name="rate"></param>
		public static void ApplyFightFleeFromDeadRate(GeneralWrapper generalWrap, ref int rate)
		{
			var general = generalWrap.Data;
			//100%无须获得伤害就会直接逃跑
			if (general.AdaptSkill(67))
			{
				rate = 100;
			}
		}

		/// <summary>
		/// 战斗中地形对前进力的判断
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="advanceRate">default30</param>
		public static void ApplyFightTerrainAdvanceRate(FightUnit unit, ref int advanceRate)
		{
			var general = unit.Army.General.Data;
			var terrain = unit.Army.CurrentFight.Terrain;
			//+400%	此ID的鬼水军武将前进力4倍
			if (general.AdaptSkill(62) && general.ArmyType == ArmyType.Navy)
			{
				// Navy holders of 62 and Mountain holders of 325 quadruple the rate; 26 on
				// mountain or forest sets it to 30, which a later 325 can still raise to 120.
				advanceRate = advanceRate * 4;
			}
			//30	此ID的武将在山地、森林地形，前进力30
			if (general.AdaptSkill(26))
			{
				if (terrain == TerrainType.Mounain || terrain == TerrainType.Forest)
				{
					advanceRate = 30;
				}
			}
			//原前进力的4倍	此ID的山地军武将，前进力原前进力的4倍
			if (general.AdaptSkill(325) && general.ArmyType == ArmyType.Mountain)
			{
				advanceRate = advanceRate * 4;
			}
		}

		/// <summary>
		/// 影响将军在白兵营旗使用单挑的概率
		/// </summary>
		/// <param name="attacker"></param>
		/// <param name="defender"></param>
		/// <param name="duelRate"></param>
		/// <returns></returns>
		public static int ApplyFightDuelSuccessRate(GeneralWrapper attacker, GeneralWrapper defender, int duelRate)
		{
			var generalAttacker = attacker.Data;
			//杀意
			if (generalAttacker.AdaptSkill(101))
			{
				// Adds 40, capped at 100.
				duelRate = GameMath.Clamp(duelRate + 40, 0, 100);
			}
			return duelRate;
		}

		/// <summary>
		/// 机制里增加士兵数量
		/// </summary>
		/// <param name="fightArmy"></param>
		/// <param name="unitAmounts"></param>
		public static void ApplyFightUnitAmount(FightArmy fightArmy, Dictionary<FightUnitType, int> unitAmounts)
		{
			var general = fightArmy.General.Data;
			//骑兵与步兵计入弓兵
			if (general.AdaptSkill(16))
			{
				// Conversions run in order and can chain: with 16 and 108, cavalry and infantry
				// first move to archers, then all three end as infantry. The dictionary must
				// contain all three unit keys.
				unitAmounts[FightUnitType.Archer] += unitAmounts[FightUnitType.Cavary] + unitAmounts[FightUnitType.Infantry];
				unitAmounts[FightUnitType.Cavary] = unitAmounts[FightUnitType.Infantry] = 0;
			}
			//此ID的武将出战时（城内除外），骑兵计入弓兵
			if (general.AdaptSkill(17) || (general.AdaptSkill(49) && !fightArmy.CurrentFight.InCastle) || general.AdaptSkill(302))
			{
				unitAmounts[FightUnitType.Archer] += unitAmounts[FightUnitType.Cavary];
				unitAmounts[FightUnitType.Cavary] = 0;
			}
			//此ID的武将出战时骑兵与弓兵计入步兵
			if (general.AdaptSkill(108) || general.AdaptSkill(82)) {
				unitAmounts[FightUnitType.Infantry] += unitAmounts[FightUnitType.Cavary] + unitAmounts[FightUnitType.Archer];
				unitAmounts[FightUnitType.Archer] = unitAmounts[FightUnitType.Cavary] = 0;
			}
			//此ID的武将出战时步兵与弓兵计入骑兵
			if (general.AdaptSkill(122) || general.AdaptSkill(81) || general.AdaptSkill(95))
			{
				// Last in the chain, so it wins over earlier conversions.
				unitAmounts[FightUnitType.Cavary] += unitAmounts[FightUnitType.Infantry] + unitAmounts[FightUnitType.Archer];
				unitAmounts[FightUnitType.Infantry] = unitAmounts[FightUnitType.Archer] = 0;
			}
		}

		/// <summary>
		/// 白兵计策使用点
		/// </summary>
		/// <param name="fightArmy"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		public static int ApplyFightStrategyPoint(FightArmy fightArmy, int point)
		{
			var general = fightArmy.General.Data;
			//+5
			if (general.AdaptSkill(36))
			{
				// Order: +5, then -5 floored at 0 against an opponent with 76, then a cap of 5
				// against an opponent with 29, then +3 for 308 after the cap, so the total can
				// reach 8 even against 29.
				point += 5;
			}
			if (fightArmy.OpponentArmy.General.Data.AdaptSkill(76))
			{
				point = GameMath.Clamp(point - 5, 0, 99999);
			}
			if (fightArmy.OpponentArmy.General.Data.AdaptSkill(29))
			{
				point = GameMath.Clamp(point, 0, 5);
			}
			if (general.AdaptSkill(308))
			{
				point += 3;
			}
			return point;
		}

		/// <summary>
		/// 白兵计策使用，影响使用成功或多次发动（中途）
		/// </summary>
		/// <param name="fightArmy"></param>
		/// <param name="strategy"></param>
		/// <param name="success"></param>
		/// <param name="turns"></param>
		public static void ApplyFightStrategyUse(FightArmy fightArmy, FightStrategy strategy, ref bool success, ref int turns)
		{
			var generalWrap = fightArmy.General;
			var opponentGeneralWrap = fightArmy.OpponentArmy.General;
			var general = generalWrap.Data;
			//伏兵
			if (general.AdaptSkill(58))
			{
				// A failed strategy in the field, or in a castle for the defender, costs the
				// opponent 10 force.
				if (!fightArmy.CurrentFight.InCastle || fightArmy.Side == FightSide.Defender)
				{
					if (!success)
					{
						var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 58, BuffType.Debuff);
						buff.Force -= 10;
					}
				}
			}
			//发动、持续回合次数+1	此ID的武将使用停止必定成功，持续回合次数+1
			if (general.AdaptSkill(53) && strategy == FightStrategy.Stop)
			{
				// Stop always succeeds for holders of 53 and lasts one extra turn.
				success = true;
				turns = turns + 1;
			}
			//此ID的武将使用隆起的计策时，隆起的持续回合+2
			if (general.AdaptSkill(99) && strategy == FightStrategy.Raise)
			{
				turns = turns + 2;
			}
		}

		/// <summary>
		/// 白兵回合改始
		/// </summary>
		/// <param name="fight"></param>
		public static void ApplyFightTurn(Fight fight)
		{
			// Captured before the loop so both armies compare against the same previous total,
			// even after the first holder of 46 overwrites it.
			var lastTotalAmount = _fightTotalAmount;
			foreach (var army in fight.Armies)
			{
				var generalWrap = army.General;
				var opponentGeneralWrap = army.OpponentArmy.General;
				//猛攻
				if (generalWrap.Data.AdaptSkill(46))
				{
					// _fightTotalAmount is shared by both armies; each holder compares with the last turn's total.
					var totalArmy = fight.GetAllActiveUnits().Sum(u => u.Amount);
					// The opponent loses 1 force when soldiers have died since the recorded total.
					if ((fight.Turn > 1) && (totalArmy < lastTotalAmount))
					{
						var buff = opponentGeneralWrap.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 46, BuffType.Debuff);
						buff.Force--;
					}
					_fightTotalAmount = totalArmy;
				}
				//死战
				if (generalWrap.Data.AdaptSkill(87))
				{
					// The side enum minus 1 selects slot 0 or 1 in _fightTotalArmies.
					var side = GameMath.Clamp((int)army.Side - 1, 0, 1);
					var current = FightArmyLogic.GetArmyAmount(army, false);
					var half = 500;
					// Triggers when the army's own count is below 500: on turn 1 if already below,
					// afterwards only on the turn it crosses from 500 or more. Example: 620 then
					// 480 adds 30 to attack and defence rates.
					if (((fight.Turn == 1) && (current < half)) || ((fight.Turn > 1) && (_fightTotalArmies[side] >= half) && (current < half)))
					{
						foreach (var gamageRate in army.UnitDamageRate.Values)
						{
							gamageRate.AttackRate += 30;
							gamageRate.DefenceRate += 30;
						}
					}
					_fightTotalArmies[side] = current;
				}
			}
		}

		/// <summary>
		/// 出战士兵的图像名称
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="moveSpriteName"></param>
		/// <param name="attackSpriteName"></param>
		public static void ApplyFightSpriteName(FightUnit unit, ref string moveSpriteName, ref string attackSpriteName)
		{
			var general = unit.Army.General.Data;
			// Later matches overwrite the names, so a cavalry unit with 95, 122 and 81 ends with
			// the Skill81 sprites.
			if (general.AdaptSkill(16) && unit.Type == FightUnitType.Archer)
			{
				moveSpriteName = unit.Type + "Skill16";
				attackSpriteName = unit.Type + "Skill16Attack";
			}
			if (general.AdaptSkill(95) && unit.Type == FightUnitType.Cavary)
			{
				moveSpriteName = unit.Type + "Skill95";
				attackSpriteName = unit.Type + "Skill95Attack";
			}
			if (general.AdaptSkill(122) && unit.Type == FightUnitType.Cavary)
			{
				moveSpriteName = unit.Type + "Skill122";
				attackSpriteName = unit.Type + "Skill122Attack";
			}
			if (general.AdaptSkill(81) && unit.Type == FightUnitType.Cavary)
			{
				moveSpriteName = unit.Type + "Skill81";
				attackSpriteName = unit.Type + "Skill81Attack";
			}
			if (general.AdaptSkill(82) && unit.Type == FightUnitType.Infantry)
			{
				moveSpriteName = unit.Type + "Skill82";
				attackSpriteName = unit.Type + "Skill82Attack";
			}
		}

		/// <summary>
		/// 部队移动后对敌人造成影响
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="attackSelf"></param>
		public static void ApplyFightPerformCommand(FightUnit unit, out bool attackSelf)
		{
			// The 15% roll is made on every command before the skill check, and it only matters in
			// field fights against an opponent general holding 97.
			attackSelf = false;
			//15%	对方武将有此技能时，野战中有15%的概率攻击自已兵
			if (GameMath.Rate(15, 100) && unit.Army.OpponentArmy.General.Data.AdaptSkill(97) && !unit.Army.CurrentFight.InCastle)
			{
				attackSelf = true;
			}
		}

		/// <summary>
		/// 白兵计策兵粮点数变化
		/// </summary>
		/// <param name="army"></param>
		/// <param name="strategy"></param>
		/// <returns></returns>
		public static int ApplyFightStrategyCost(FightArmy army, FightStrategy strategy)
		{
			var cost = CoreMethod.Fight_GetStrategyCost(strategy);

			var general = army.General.Data;
			//火箭
			if (general.AdaptSkill(206) && strategy == FightStrategy.Bomb)
			{
				// Halves the base cost of Bomb for holders of 206, rounded down.
				cost /= 2;
			}
			return cost;
		}
	}
}
