/*
 * Skill hooks for the strategic map. A monthly pass over employed generals changes city rule,
 * gold, food and loyalty. Other hooks adjust development, people relief, command count, tax,
 * disaster loss, recruitment and search results, changing ref parameters or the passed objects in
 * place.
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
		/// 每月武将特技生效
		/// </summary>
		/// <param name="play"></param>
		/// <param name="events"></param>
		public static void ApplySkillMonthly(GamePlay play, List<GameEvent> events)
		{
			foreach (var general in GameData.GetEmployedGenerals())
			{
				// City must be non-null because GetKingdom is called on it; the kingdom may be
				// null, and 323 and 324 check for that.
				var city = general.GetCity();
				var kingdom = city.GetKingdom();
				//有德武将
				if (general.AdaptSkill(114))
				{
					general.GetCity().Rule += 5;
					foreach (var gens in general.GetCity().GetGenerals())
					{   //所有与得德将领忠诚度<90的都会+2
						// The holder itself is skipped; every other general in the city below 90
						// loyalty gains 2.
						if (gens != general && gens.Loyal < 90)
						{
							gens.Loyal += 2;
						}

					}
				}
				//御同事
				if (general.AdaptSkill(10))
				{
					city.Rule += 2;
				}
				//民政屠杀
				if (general.AdaptSkill(309))
				{
					city.Gold += GameMath.Rand(20, 40);
					city.Food += GameMath.Rand(30, 60);
				}
				//左慈的特技
				if (general.AdaptSkill(127))
				{
					city.Gold += 2000;
					city.Food += 2000;
				}
				//反贼头子特技
				if (general.AdaptSkill(323) && kingdom != null)
				{
					foreach (var cit in kingdom.GetCities())
					{
						// Each city of the kingdom gains a random amount up to a tenth of its gap
						// to CITY_MAX_RULE, so a gap of 40 rolls Rand(0, 4).
						cit.Rule += GameMath.Rand(0, (GameParams.CITY_MAX_RULE - cit.Rule) / 10);
					}
				}
				//特技凶暴
				if (general.AdaptSkill(324) && kingdom != null)
				{
					foreach (var gen in kingdom.GetGenerals())
					{
						if (gen.Loyal < 90)
						{
							// The upper bound is a tenth of the gap to 100 plus 1: loyalty 70
							// rolls Rand(1, 4).
							gen.Loyal += GameMath.Rand(1, (100 - gen.Loyal) / 10 + 1);
						}
					}
				}
			}
		}
		/// <summary>
		/// 内政影响开发
		/// </summary>
		/// <param name="general">建设执行者</param>
		/// <param name="type">开发类型</param>
		/// <param name="develop">开发数值</param>
		/// <param name="fee">费用</param>
		/// <param name="ruleAdd">治安增加</param>
		public static void ApplyCityDevelopment(DevelopmentType type, General general, ref int develop, ref int fee, ref int ruleAdd)
		{
			// The developer's kingdom must be non-null; kingdom-wide skills look at all its
			// generals.
			var generals = general.GetKingdom().GetGenerals();
			var city = general.GetCity();
			var generalsInCity = city.GetGenerals();
			//特技：富国——开发度翻倍
			if (general.AdaptSkill(35))
			{
				// Multipliers compound in order. Example: develop 10 on Farm with 35 and 5 gives
				// 20 then 60, and a kingdom general with 9 makes 90.
				develop = develop * 2;
			}
			//特技：文治大师——农业开发翻三倍
			if (type == DevelopmentType.Farm && general.AdaptSkill(5))
			{
				develop = develop * 3;
			}
			//御同事
			if (type == DevelopmentType.Commerial && generals.AdaptSkill(7))
			{
				// Integer arithmetic: 3 / 2 after the multiply truncates, so 5 becomes 7.
				develop = develop * 3 / 2;
			}
			//应劭:所在都市开发度增加20%
			if (city.GetLeader().AdaptSkill(8))
			{
				// Checks the city's leader, not the developer.
				develop = GameMath.UpdateByPercent(develop, 20);
			}
			//温厚
			if (type == DevelopmentType.Farm && generals.AdaptSkill(9))
			{
				develop = develop * 3 / 2;
			}
			//特技：生命源泉民忠开发度增加，
			if (type == DevelopmentType.Population && generalsInCity.AdaptSkill(310))
			{
				develop = develop * 2;
			}
			//特技符术：开发度增加20%
			if (general.AdaptSkill(307))
			{
				develop = GameMath.UpdateByPercent(develop, 20);
			}
			//特技节俭：每次开发消耗的金钱少一半
			if (general.AdaptSkill(68))
			{
				fee = fee / 2;
			}
			//凯旋之光
			if (general.AdaptSkill(311) && type == DevelopmentType.AntiDisaster)
			{
				develop = GameMath.UpdateByPercent(develop, 50);
			}
			//修齐万福
			if (general.AdaptSkill(313) && develop > 0)
			{
				if (type == DevelopmentType.Farm || type == DevelopmentType.Commerial)
				{
					// Adds Rand(2, 9) hundreds to population when development is positive.
					city.Population += GameMath.Rand(2, 9) * 100;
				}

			}

			//牧民
			if (general.AdaptSkill(314))
			{
				ruleAdd = ruleAdd * 2;
			}

			//经世之道
			if (general.AdaptSkill(315) && type == DevelopmentType.Farm)
			{
				// The percent bonus is the city generals' armies plus Redif divided by 200, capped
				// at 50: 4000 troops give +20%.
				var mulriple = GameMath.Clamp((generalsInCity.Sum((g) => { return g.Army; }) + city.Redif) / 200, 0, 50);
				develop = GameMath.UpdateByPercent(develop, mulriple);
			}

			//华商
			if (general.AdaptSkill(316) && type == DevelopmentType.Commerial)
			{
				// Adds 5% per general in the city, capped at 50%.
				var mulriple = GameMath.Clamp(generalsInCity.Count() * 5, 0, 50);
				develop = GameMath.UpdateByPercent(develop, mulriple);
			}
		}

		/// <summary>
		/// 内政影响流民
		/// </summary>
		/// <param name="general"></param>
		/// <param name="resource"></param>
		public static void ApplyCityGivePeople(General general, CityResource resource, ref int ruleAdd)
		{
			//忠德
			if (general.AdaptSkill(312))
			{
				ruleAdd = GameMath.UpdateByPercent(ruleAdd, 50);
			}
		}

		/// <summary>
		/// 军师能认命的数量
		/// </summary>
		/// <param name="kingdom"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public static int ApplyKingdomCommandCount(Kingdom kingdom, int count)
		{
			var generals = kingdom.GetGenerals();
			//五智之武
			if (generals.AdaptSkill(28))
			{
				// Any kingdom general with 28 allows one more command.
				count += 1;
			}
			return count;
		}

		/// <summary>
		/// 都市征收税收影响
		/// </summary>
		/// <param name="city"></param>
		/// <param name="resource"></param>
		public static void ApplyCityGainTax(City city, ref int resource)
		{
			var generals = city.GetGenerals();
			//上海租界
			if (generals.AdaptSkill(69))
			{
				resource = GameMath.UpdateByPercent(resource, 30);
			}
		}

		/// <summary>
		/// 都市灾害发生时发生率
		/// </summary>
		/// <param name="city"></param>
		/// <param name="rate"></param>
		public static void ApplyDisasterLossRate(City city, ref float rate)
		{
			var generals = city.GetGenerals();
			//贤明
			if (generals.AdaptSkill(318))
			{
				// Halves the rate the caller passed in.
				rate = rate / 2;
			}
		}

		/// <summary>
		/// 都市征兵时
		/// </summary>
		/// <param name="city"></param>
		/// <param name="army"></param>
		/// <param name="fee"></param>
		/// <param name="populcationReduce"></param>
		public static void AppleCityRecruitArmy(City city, ref int army, ref int fee, ref int populcationReduce)
		{
			var generals = city.GetGenerals();
			//果决
			if (generals.AdaptSkill(319))
			{
				fee = GameMath.UpdateByPercent(fee, -20);
				// Cuts the fee by 20% and halves the population loss with integer division.
				populcationReduce = populcationReduce / 2;
			}
		}

		public static void AppleCitySearch(City city, General general, Resource resource)
		{
			//文官探索
			if (general.AdaptSkill(317) && resource is CityResource)
			{
				var cityResource = resource as CityResource;
				// Food finds become gold of the same amount; gold finds under 50 grow by half, and
				// larger gold finds become one treasure with no gold.
				if (cityResource.Food > 0)
				{
					cityResource.Gold = cityResource.Food;
					cityResource.Food = 0;
				}
				else if (cityResource.Gold > 0)
				{
					if (cityResource.Gold < 50)
					{
						cityResource.Gold = cityResource.Gold * 3 / 2;
					}
					else
					{
						cityResource.Treasure = 1;
						cityResource.Gold = 0;
					}
				}
			}
		}


		public static void ApplySpecialGeneralToGod(General general)
		{
			if (general.AdaptSkill(121))
			{
				// Sets the General's base intelligence to 100 each time this is called for a
				// holder of 121.
				general.Intelligence = 100;
			}
		}
	}
}
