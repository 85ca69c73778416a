/*
 * Runs the special story events for one game step. HandleSpecialEvens is the only public entry and
 * calls each private handler in a fixed order. Each handler reads world state through GameData and
 * the GamePlay passed in, changes generals, cities, kingdoms and play.Tasks directly, and appends
 * any announcement to the shared events list. Several handlers treat the first active kingdom as
 * the leading power and compare it with the player's kingdom. Because the handlers run in sequence
 * and write state immediately, a city that changes owner in an earlier handler is already seen by
 * later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

// ReSharper disable PossibleNullReferenceException

namespace Game.Logic
{
	/// <summary>
	/// 特殊事件逻辑
	/// </summary>
	public static class SpecialEventLogic
	{
		/// <summary>
		/// General ids looked up with GameData.GetGeneralById by the handlers below; GENERAL_HAN is
		/// internal so other classes in the assembly can read it.
		/// </summary>
		private const int GENERAL_MU = 998;
		internal const int GENERAL_HAN = 997;
		private const int GENERAL_HUI = 994;
		private const int GENERAL_QIU = 995;
		private const int GENERAL_AI = 993;

		/// <summary>
		/// 处理特殊事件
		/// </summary>
		/// <param name="play"></param>
		/// <param name="events"></param>
		public static void HandleSpecialEvens(GamePlay play, List<GameEvent> events)
		{
			#region 核心逻辑
			// 武将叛变
			HandleLeaderBetrayEvent(play, events);

			// 自定义君主的调教
			HandleCustomKingTrainingEvent(play, events);

			// 奇遇
			HandleAdventureEvent(play, events);
			#endregion

			// The coalition, emperor rescue, resurrected army and heroine events only run in
			// Fantics mode or harder; the betrayal, custom-ruler trials and adventures above run in
			// every mode.
			if(GameInstance.Mode < GameMode.Fantics)
			{
				return;
			}

			#region 富有挑战性的逻辑
			// 讨贼檄文
			HandlePlayTargetKingdomEvent(play, events);

			// 迎接天子
			HandlePlayEmperorReturnEvent(play, events);

			// 曹操之立
			HandlePlayChaoEvent(play, events);

			// 美女复仇
			HandleBeautyRaiseEvent(play, events);
			#endregion
		}

		/// <summary>
		/// 处理曹操之立
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandlePlayChaoEvent(GamePlay play, List<GameEvent> eves)
		{
			// The roll is passed the years elapsed beyond five together with 20; a false result
			// ends the handler before any lookup.
			var should = GameMath.Rate(play.PassYear - 5, 20);
			if(should == false)
			{
				return;
			}

			// First() throws if no kingdom is active; the kingdom it returns is taken as the top
			// power, and the event needs it to be the player's.
			var topPower = GameData.GetAllActiveKingdoms().First();
			var boss = GameData.GetGeneralById(GameParams.GENERAL_CHAO_ID);
			if(boss == null)
			{
				return;
			}

			// Any employed general already in Boss form blocks the event.
			var living = GameData.GetActiveGenerals().Any(g => g.Status == GeneralStatus.Employed && g.Form == GeneralForm.Boss);
			// Status*10000 - Score groups the fallen by status value and, within a group, puts
			// higher Score first while scores stay below 10000: a score of 80 sorts ahead of 50.
			var deads = GameData.GetRealGenerals().Where(g => g.Form != GeneralForm.Boss && (g.Status == GeneralStatus.Dead || g.Status == GeneralStatus.Dismissed)).OrderBy(g => (int) g.Status*10000 - g.Score);
			var validCities = GameData.GetAllCities().Where(c => c.KingdomId == 0);
			// Either the player's domination rate is under 150 with at least 29 fallen generals,
			// or 59 or more have fallen whatever the rate. deads is a lazy query, so each Count()
			// re-runs it.
			if((CoreMethod.Kingdom_GetDominationRate(play.PlayerKingdom) < 150 && deads.Count() >= 29) || deads.Count() >= 59)
			{
				// Besides the player leading, the chosen general must not already rule a kingdom,
				// and at least one city with no owner (KingdomId 0) must exist to host the
				// uprising.
				if(topPower == play.PlayerKingdom && boss.IsKing == false && living == false && validCities.Count() >= 1)
				{
					var city = GameMath.RandomItem(validCities);
					// Snapshot the query so the loop below walks a fixed list rather than
					// re-evaluating the filter while generals are being changed.
					var deadGenerals = deads.ToArray();

					// 当boss是一个城市的主官时，会有很多麻烦的事件，因此要先取消他的主官资格
					if(boss.IsLeader)
					{
						// The old city is read before CityId is cleared so AutoAssignLeader can
						// refill its leader post.
						var oldCity = boss.GetCity();
						boss.CityId = 0;
						CityLogic.AutoAssignLeader(oldCity);
					}

					// 先变为君主
					var kingdom = CoreMethod.Kingdom_Create(boss, city);
					// If kingdom creation fails, nobody is revived and no event is raised.
					if(kingdom == null)
					{
						return;
					}

					// 复活处理
					GeneralLogic.AlterToBoss(boss);
					// Each fallen general is moved into the host city before being changed to
					// ghost form.
					foreach(var deadGeneral in deadGenerals)
					{
						deadGeneral.CityId = city.Id;
						GeneralLogic.AlterToGhost(deadGeneral);
					}

					CityLogic.FullFill(city);
					CityLogic.FullDevelop(city);

					var message = string.Format("在{0}的残暴统治下，生灵涂炭，民不聊生! |神秘的君主重新召唤逝去的英雄，在{1}举出义旗|一场拯救中华大地的决战就此拉开序幕！", UIHelper.Danger(play.PlayerKingdom.Name), UIHelper.Warning(city.Name));
					eves.Add(new GameEvent(GameEventType.Play_Chao, "公侯将相 宁有种乎!?")
					{
						Reporter = boss,
						RelatedCities = new[]
						{
							city
						},
						Description = message
					});
				}
			}
		}

		/// <summary>
		/// 处理讨贼檄文
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandlePlayTargetKingdomEvent(GamePlay play, List<GameEvent> eves)
		{
			var topPower = GameData.GetAllActiveKingdoms().First();
			// The coalition can form in the first ten years, or later only while this rate stays
			// at 100 or below.
			var mainPowerRate = CoreMethod.Kingdom_GetDominationRate(play.PlayerKingdom);
			var emperor = GameData.GetGeneralById(GENERAL_HAN);
			// All must hold: the emperor is not serving the player, the early-or-low-rate clause,
			// the player is the top power, and the player owns at least a third of all cities by
			// integer division (40 cities gives 13).
			if(GeneralLogic.IsEmployedInKingdom(emperor, play.PlayerKingdom) == false && 
				(play.PassYear <= 10 || mainPowerRate <= 100) && 
				topPower == play.PlayerKingdom && topPower.GetCities().Length >= GameData.GetAllCities().Length/3)
			{
				// TargetKingdomId 0 means no target yet, so the announcement is raised only on the
				// call that first sets it; the effects below apply on every call while the
				// conditions hold.
				if(play.TargetKingdomId == 0)
				{
					play.TargetKingdomId = topPower.Id;
					var text = string.Format("公元{0}年，{1}自恃武力强盛，悍然篡汉自立|天下英雄为保卫汉室江山再次聚集，与汉贼势不两立！", UIHelper.Warning(play.Year), UIHelper.Danger(play.PlayerKingdom.Name));
					eves.Add(new GameEvent(GameEventType.Play_TargetKingdom, "汉贼不两立!")
					{
						Description = text
					});
				}

				// Alliances among AI kingdoms are rebuilt on every qualifying call, not only when
				// the target is first set.
				var aiKingdoms = GameData.GetAllActiveKingdoms().Where(KingdomLogic.IsAI).ToArray();
				KingdomLogic.MakeAlliances(aiKingdoms);

				var playerCityIds = topPower.GetCities().Select(c => c.Id);
				foreach(var dismissGeneral in GameData.GetActiveGenerals().Where(g => g.Status == GeneralStatus.Dismissed && playerCityIds.Contains(g.CityId)))
				{
					GeneralLogic.RoamCity(dismissGeneral);
				}

				// 处理民心和武将忠诚
				foreach(var general in topPower.GetGenerals().Where(g => g.IsKing == false))
				{
					// Lower morality gives a larger first argument: morality 60 rolls 30 against
					// 100 to lose one loyalty point, while morality 90 or more gives zero or less.
					if(GameMath.Rate((90 - general.Morality), 100))
					{
						general.Loyal--;
					}
				}

				// 处理太守治安
				foreach(var city in topPower.GetCities())
				{
					// Each player city's rule is cut by a random percent between 0 and a tenth of
					// its leader's missing morality: leader morality 70 allows up to 3.
					city.Rule = GameMath.UpdateByPercent(city.Rule, -GameMath.Rand(0, (100 - city.GetLeader().Morality)/10));
				}

				// 非势力武将获得经验
				foreach(var aiGeneral in GameData.GetActiveGenerals().Where(g => g.Status == GeneralStatus.Employed && !playerCityIds.Contains(g.CityId)))
				{
					// Integer division truncates before multiplying by 100, so the rate moves in
					// steps of 100: stats summing to 250 give 250/30 = 8, then 800.
					var rate = (aiGeneral.Force + aiGeneral.Intelligence + aiGeneral.Morality)/30*100;
					CoreMethod.General_GetExperience(aiGeneral, rate);
				}
			}
			else
			{
				// The test is >= 0, so with no target set this branch still runs and removes AI
				// alliances on each call where the conditions fail.
				if(play.TargetKingdomId >= 0)
				{
					play.TargetKingdomId = 0;
					var aiKingdoms = GameData.GetAllActiveKingdoms().Where(KingdomLogic.IsAI).ToArray();
					KingdomLogic.RemoveAlliances(aiKingdoms);
				}
			}
		}

		/// <summary>
		/// 处理迎接天子
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandlePlayEmperorReturnEvent(GamePlay play, List<GameEvent> eves)
		{
			var mainPower = play.PlayerKingdom;
			var emperor = GameData.GetGeneralById(GENERAL_HAN);

			if(emperor == null)
			{
				return;
			}

			// Candidate city: owned by another kingdom, bordering a player city and not tied to a
			// task currently in battle; the highest ForceScore wins, or null if none qualify.
			var emperorCity = GameData.GetAllCities().Where(c => c.KingdomId != mainPower.Id && c.KingdomId > 0 && c.GetConnectedCities().Any(cc => cc.KingdomId == mainPower.Id) && play.Tasks.Any(t => t.RelatedCityId == c.Id && t.InBattle) == false).OrderByDescending(c => c.ForceScore).FirstOrDefault();
			// A non-king general with intelligence and morality both at 90 or more is needed to
			// report the news.
			var strategist = mainPower.GetGenerals().FirstOrDefault(g => g.IsKing == false && g.Intelligence >= 90 && g.Morality >= 90);
			// The roll's first argument is the player's city count against 100; debug mode skips
			// the roll.
			if(GameMath.Rate(mainPower.GetCities().Count(), 100) || GameInstance.DebugMode)
			{
				// Status NotStart means the emperor has not appeared yet; setting Started below keeps
				// the rescue from being offered twice.
				if(strategist != null && emperor.Status == GeneralStatus.NotStart && emperorCity != null)
				{
					emperor.Status = GeneralStatus.Started;
					GeneralLogic.MoveToCity(emperor, emperorCity);

					var text = string.Format("主公，风闻{0}不堪{1}欺压，已经逃至{2}|主公何不趁此机会接回汉帝，洗刷汉贼恶名！", UIHelper.Warning(emperor.Name), UIHelper.Danger(emperorCity.GetKingdom().Name), UIHelper.Warning(emperorCity.Name));
					eves.Add(new GameEvent(GameEventType.Play_EmperorReturn, "献帝还京!")
					{
						Reporter = strategist,
						RelatedCities = new[]
						{
							emperorCity
						},
						Description = text
					});

					// The rescue task ends six CurrentYearMonth units after it starts, is tied to
					// the emperor and his city, and rewards gaining him.
					var task = new GameTask("拯救" + UIHelper.Success(emperor.Name) + "!", TaskType.RescueGeneral, play.CurrentYearMonth)
					{
						EndTime = play.CurrentYearMonth + 6,
						RelatedCityId = emperorCity.Id,
						RelatedGeneralId = emperor.Id,
						Reward = TaskReward.GainGeneral,
						StartComment = string.Format("据传闻,{0}就在战场中,{1}必须亲自带队营救,向天下彰显勤王忠心!", UIHelper.Success(emperor.Name), UIHelper.Warning("主公")),
						SuccessComment = string.Format("众卿家忠心可嘉,愿大家与朕一起共同光复汉室江山！"),
						FailComment = string.Format("{0}陷入敌方重围,生死未卜,营救任务失败!", UIHelper.Danger(emperor.Name))
					};

					play.Tasks.Add(task);
				}
			}
		}

		/// <summary>
		/// 处理美女复仇
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandleBeautyRaiseEvent(GamePlay play, List<GameEvent> eves)
		{
			if(GameData.GetAllActiveKingdoms().Length >= GameParams.KINGDOM_ACTIVE_MAX)
			{
				return;
			}

			var topPower = GameData.GetAllActiveKingdoms().First();
			var mu = GameData.GetGeneralById(GENERAL_MU);
			var emperor = GameData.GetGeneralById(GENERAL_HAN);

			if(mu == null)
			{
				return;
			}

			// All must hold: the player is the top power, she is employed there without ruling,
			// domination rate is at most 120, she is not in the emperor's city (or the emperor is
			// absent), the player owns strictly more than a third of all cities, and the 0.3
			// percentage roll passes.
			if(topPower == play.PlayerKingdom && 
				mu.Status == GeneralStatus.Employed &&
				mu.GetKingdom() == topPower &&
				CoreMethod.Kingdom_GetDominationRate(topPower) <= 120 &&
				mu.IsKing == false &&
				(emperor == null || mu.CityId != emperor.CityId) &&
				topPower.GetCities().Length > GameData.GetAllCities().Length / 3 &&
				GameMath.Percentage(0.3f))
			{
				// 取得美人可以复仇的城市
				var candidateCities = new List<City>();
				City bestCandidate = null;
				// Cities led by the player's king are never candidates.
				foreach(var city in topPower.GetCities())
				{
					var leader = city.GetLeader();
					if(leader == topPower.GetKing())
					{
						continue;
					}

					// A city she leads herself is always a candidate and becomes the base of the
					// new kingdom.
					if(leader == mu)
					{
						candidateCities.Add(city);
						bestCandidate = city;
					}
					else
					{
						var fitness = GeneralLogic.GetFitnessWithOther(mu, leader);
						// Male leaders join on a roll of 100 minus their fitness with her against
						// 200, so fitness 40 rolls 60 of 200.
						if(leader.Sex == GeneralSex.Man && GameMath.Rate(100 - fitness, 200))
						{
							candidateCities.Add(city);
						}
					}
				}

				if(candidateCities.Count > 0)
				{
					// Without a city of her own, the candidate with the highest ForceScore becomes
					// the base.
					if(bestCandidate == null)
					{
						bestCandidate = candidateCities.OrderByDescending(c => c.ForceScore).First();
					}

					// 美女自立
					var newMuKingdom = CoreMethod.Kingdom_Create(mu, bestCandidate);
					if(newMuKingdom != null)
					{
						// The base is removed so the loop below flips and reports only the other
						// candidates.
						candidateCities.Remove(bestCandidate);

						var text = string.Format("各路英雄豪杰，{0}并非我心目中的英雄|有违当初与我定下的匡扶社稷的宏愿|如今我准备重举义旗，请大家助我打下美人江山！", UIHelper.Danger(topPower.GetKing().Name));
						eves.Add(new GameEvent(GameEventType.Play_BeautyRaise, "江山美人")
						{
							Reporter = mu,
							Description = text
						});

						// 城市的太守也要有样学样
						foreach(var city in candidateCities)
						{
							city.KingdomId = newMuKingdom.Id;

							text = string.Format("我愿追随{0}，共襄美人天下！", UIHelper.Success(mu.Name));
							// Follow-up reports use WaitTime 2 and no sound, unlike the main
							// announcement.
							eves.Add(new GameEvent(GameEventType.Betray, "武将策反")
							{
								Reporter = city.GetLeader(),
								RelatedCities = new[] { city },
								Description = text,
								WaitTime = 2,
								PlaySound = false
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// 处理太守叛变
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandleLeaderBetrayEvent(GamePlay play, List<GameEvent> eves)
		{
			// Nothing happens when betrayal is set to No or the active kingdom count has reached
			// KINGDOM_ACTIVE_MAX.
			if(GameInstance.BetrayLevel == GameLevelBetray.No || GameData.GetAllActiveKingdoms().Length >= GameParams.KINGDOM_ACTIVE_MAX)
			{
				return;
			}

			foreach(var city in GameData.GetAllCities())
			{
				if(city.KingdomId == 0)
				{
					continue;
				}

				var kingdom = city.GetKingdom();
				var leader = city.GetLeader();
				var king = kingdom.GetKing();
				// Kings never betray, and a kingdom's last city cannot leave.
				if(leader == king || kingdom.GetCities().Count() == 1)
				{
					continue;
				}

				// Boss and Ghost forms never betray; above Marshal difficulty, loyalty 98 or more
				// also protects a leader.
				if(leader.Form == GeneralForm.Boss || leader.Form == GeneralForm.Ghost)
				{
					continue;
				}

				if(GameDifficulty.HigherThanMarshal && leader.Loyal >= 98)
				{
					continue;
				}

				// At VeryHard only non-AI kingdoms lose cities to betrayal.
				if(GameInstance.BetrayLevel == GameLevelBetray.VeryHard && KingdomLogic.IsAI(kingdom))
				{
					continue;
				}

				var fitness = GeneralLogic.GetFitnessWithOther(leader, king);
				var relate = GeneralLogic.GetRelationshipWithKingdom(leader, kingdom);
				// changeData is the percent passed to UpdateByPercent: relationship -2 gives 40
				// and relationship 3 gives -30, so negative relationships weigh double.
				var changeData = -relate * (relate < 0 ? 20 : 10);
				var newRate = GameMath.UpdateByPercent(fitness, changeData);
				// The king's morality counts twice as strongly as the leader's own (quarters
				// versus eighths, integer division).
				newRate = GameMath.UpdateByPercent(newRate, -king.Morality/4);
				newRate = GameMath.UpdateByPercent(newRate, -leader.Morality/8);
				// Below VeryHard, loyalty above 90 cuts the rate by 10 percent per point (93 gives
				// -30), and above 95 a further 10 is subtracted, floored at 0.
				if(GameInstance.BetrayLevel < GameLevelBetray.VeryHard)
				{
					if(leader.Loyal > 90)
					{
						newRate = GameMath.UpdateByPercent(newRate, (leader.Loyal - 90)*-10);
					}
					if(leader.Loyal > 95)
					{
						newRate = GameMath.Clamp(newRate - 10, 0, 99999);
					}
				}

				// A coalition target doubles the rate and an AI kingdom halves it; both can apply.
				if(KingdomLogic.IsTarget(kingdom))
				{
					newRate *= 2;
				}
				if(KingdomLogic.IsAI(kingdom))
				{
					newRate /= 2;
				}

				// maxRate is the roll's denominator and shrinks by 50 per passed year down to a
				// floor; if RateBigToSmall were 1 at year 10 it would be 2000 - 500 = 1500. Hard
				// and VeryHard multiply the rate by 2 or 4 and lower both base and floor.
				var maxRate = GameMath.Clamp(GameDifficulty.RateBigToSmall * 2000 - (play.PassYear*50), 1000, 99999);
				if(GameInstance.BetrayLevel == GameLevelBetray.Hard)
				{
					newRate *= 2;
					maxRate = GameMath.Clamp(GameDifficulty.RateBigToSmall * 1500 - (play.PassYear * 50), 750, 99999);
				}
				if(GameInstance.BetrayLevel == GameLevelBetray.VeryHard)
				{
					newRate *= 4;
					maxRate = GameMath.Clamp(GameDifficulty.RateBigToSmall * 1000 - (play.PassYear * 50), 500, 99999);
				}
				var shouldBetray = GameMath.Rate(newRate, maxRate);
				if(shouldBetray == false)
				{
					continue;
				}

				Kingdom targetKingdom = null;
				// Each distinct neighbouring kingdom other than the leader's own gets one roll, in
				// the order GetConnectedCities yields them; the first success is the destination.
				foreach(var nextKingdom in city.GetConnectedCities().Where(c => c.KingdomId > 0).Select(c => c.GetKingdom()).Distinct())
				{
					if(nextKingdom == kingdom)
					{
						continue;
					}

					var otherFitness = GeneralLogic.GetFitnessWithOther(leader, nextKingdom.GetKing());
					var otherRelate = GeneralLogic.GetRelationshipWithKingdom(leader, nextKingdom) * 10;
					// Low fitness with the neighbour's king raises the value: fitness 30 gives 70
					// before the relationship adjustment of 10 percent per point; a coalition
					// target halves it, and it is rolled against 500.
					var changeOtherData = GameMath.UpdateByPercent(100 - otherFitness, otherRelate);
					if(KingdomLogic.IsTarget(nextKingdom))
					{
						changeOtherData /= 2;
					}
					var randOtherWill = GameMath.Rate(changeOtherData, 500);
					if(randOtherWill)
					{
						targetKingdom = nextKingdom;
						break;
					}
				}

				// With no willing neighbour the leader founds a kingdom in this city; if creation
				// fails nothing is reported.
				if(targetKingdom == null)
				{
					var newKingdom = CoreMethod.Kingdom_Create(leader, city);
					if(newKingdom != null)
					{
						var text = string.Format("我{0}今日决意脱离{1}统治,自立为王,与各路英雄逐鹿中原!", UIHelper.Warning(leader.Name), UIHelper.Danger(kingdom.Name));
						eves.Add(new GameEvent(GameEventType.Betray, "自立为王")
						{
							Reporter = leader,
							RelatedCities = new[] { city },
							Description = text
						});
					}
				}
				else
				{
					// Joining a neighbour changes only the city's owner.
					city.KingdomId = targetKingdom.Id;
					var text = string.Format("我{0}今日决意脱离{1}另寻明主,扶保{2}创立太平盛世!", UIHelper.Warning(leader.Name), UIHelper.Danger(kingdom.Name), UIHelper.Success(targetKingdom.Name));
					eves.Add(new GameEvent(GameEventType.Betray, "投奔他国")
					{
						Reporter = leader,
						RelatedCities = new[] { city },
						Description = text
					});
				}
			}
		}

		/// <summary>
		/// 自定义君主的成长
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandleCustomKingTrainingEvent(GamePlay play, List<GameEvent> eves)
		{
			var mainPowerKingdom = play.PlayerKingdom;
			var king = mainPowerKingdom.GetKing();
			var genshin = GameData.GetGeneralById(GENERAL_HUI);
			var gensin = GameData.GetGeneralById(GENERAL_QIU);

			// Only a custom king gets trials, and outside debug mode a passing 0.5 percentage roll
			// skips this call.
			if(king.IsCustom == false || (GameMath.Percentage(0.5f) && !GameInstance.DebugMode))
			{
				return;
			}

			// Same choice as the emperor rescue: the strongest enemy city bordering the player and
			// not tied to a task in battle.
			var trialCity = GameData.GetAllCities().Where(c => c.KingdomId != mainPowerKingdom.Id && c.KingdomId > 0 && c.GetConnectedCities().Any(cc => cc.KingdomId == mainPowerKingdom.Id) && play.Tasks.Any(t => t.RelatedCityId == c.Id && t.InBattle) == false).OrderByDescending(c => c.ForceScore).FirstOrDefault();
			if(trialCity == null)
			{
				return;
			}

			// The level-4 trial needs no normal skill on the king and no existing GainSkill4 task;
			// once created it returns, so the level-8 trial cannot be offered in the same call.
			if(king.Level >= 4) // 只会出现一个
			{
				if(!king.Skills.Any(s => s.IsNormal))
				{
					var hasTask = play.Tasks.Any(t => t.Reward == TaskReward.GainSkill4);
					if(hasTask == false)
					{
						var text = UIHelper.Warning("苍天如圆盖 陆地似棋局 世人黑白分 往来争荣辱");
						eves.Add(new GameEvent(GameEventType.Play_HeroTrain, "将军的试炼!")
						{
							Reporter = genshin,
							RelatedCities = new[] { trialCity },
							Description = text
						});

						var myTask = new GameTask(UIHelper.Success("将军") + "的试炼!", TaskType.SearchGeneral, play.CurrentYearMonth)
						{
							RelatedCityId = trialCity.Id,
							RelatedGeneralId = genshin.Id,
							Reward = TaskReward.GainSkill4,
							StartComment = string.Format("据传闻,在{0}战场中出现神秘的隐士|传言: {1}", UIHelper.Success(trialCity.Name), UIHelper.Warning("荣者自安安 辱者定碌碌 南阳有隐居 高眠卧不足")),
							SuccessComment = string.Format("你虽不是三国之人,却怀安邦定国之志,但你空有其志,无有其才!"),
							FailComment = string.Format("你虽然找到了这里,但我却没有什么可以教你!"),
						};

						play.Tasks.Add(myTask);
						return;
					}
				}
			}

			// 只会出一个，所以无需else
			if(king.Level >= 8)
			{
				// The level-8 trial is offered when the king has neither an advanced nor a super
				// skill and no GainSkill8 task exists; it is a fight task rather than a search.
				if(!king.Skills.Any(s => s.IsAdvanced || s.IsSuper))
				{
					var hasTask = play.Tasks.Any(t => t.Reward == TaskReward.GainSkill8);
					if(hasTask == false)
					{
						var text = UIHelper.Danger("历经千年的追索,终于让我在三国世界找到了你!");
						eves.Add(new GameEvent(GameEventType.Play_HeroTrain, "都督的试炼!")
						{
							Reporter = gensin,
							RelatedCities = new[] { trialCity },
							Description = text
						});

						var myTask = new GameTask(UIHelper.Success("都督") + "的试炼!", TaskType.FightGeneral, play.CurrentYearMonth)
						{
							RelatedCityId = trialCity.Id,
							RelatedGeneralId = gensin.Id,
							Reward = TaskReward.GainSkill8,
							StartComment = string.Format("据传闻,在{0}战场中出现黑暗的骑士|四处传言: {1}", UIHelper.Success(trialCity.Name), UIHelper.Danger("时空的追捕人 梦想的吞噬者")),
							SuccessComment = string.Format("我竟然失败了 似乎有一股神奇的力量在协助你 收下这个技能 好自为之吧!"),
							FailComment = string.Format("今日让你侥幸逃脱 但总有一天会了结我们的恩怨!"),
						};

						play.Tasks.Add(myTask);
					}
				}
			}
		}

		/// <summary>
		/// 奇遇
		/// </summary>
		/// <param name="play"></param>
		/// <param name="eves"></param>
		private static void HandleAdventureEvent(GamePlay play, List<GameEvent> eves)
		{
			var mainPowerKingdom = play.PlayerKingdom;
			var gabriel = GameData.GetGeneralById(GENERAL_AI);

			// While an adventure is open nothing new starts; it is closed once the current time
			// passes its StartTime, and the handler still returns, so a new one can begin only on
			// a later call.
			if(Adventure.Current != null)
			{
				if(play.CurrentYearMonth > Adventure.Current.StartTime)
				{
					Adventure.Close();
				}

				return;
			}

			// Adventures need a remaining yearly allowance and start only in month 3 or 9; the
			// allowance is spent before the city is picked.
			if(play.AdventurePossibleCountInYear <= 0)
			{
				return;
			}

			var monthInYear = play.Month;
			if(monthInYear != 3 && monthInYear != 9)
			{
				return;
			}

			play.AdventurePossibleCountInYear--;

			// 随机城市
			var city = GameMath.RandomItem(mainPowerKingdom.GetCities());

			// Adventure.Start stores this adventure, which later calls read back as
			// Adventure.Current.
			var adventure = new Adventure
			{
				AdventureCity = city,
				AdventureGeneral = gabriel,
				StartTime = play.CurrentYearMonth
			};

			Adventure.Start(adventure);

			eves.Add(new GameEvent(GameEventType.Adventure, "城市奇遇!")
			{
				Reporter = gabriel,
				RelatedCities = new[] { city },
				Description = UIHelper.Warning("苍天已死 英雄难觅 天下豪杰唯将军与艾尔!")
			});

			// The visiting general is rebuilt each time: max level, then stats drawn from a range
			// set by play.AdventureCount.
			GeneralLogic.UpgradeTo(gabriel, GameParams.GENERAL_MAX_LEVEL);
			// AdventureCount * 3 clamped to 50..200 sets the floor; the ceiling is 99, rising to
			// 199 once the floor passes 100 and 255 at 200. AdventureCount 40 gives floor 120 and
			// ceiling 199.
			var minProperty = GameMath.Clamp(play.AdventureCount * 3, 50, 200);
			var maxProperty = 99;
			if(minProperty > 100)
			{
				maxProperty = 199;
			}
			if(minProperty == 200)
			{
				maxProperty = 255;
			}
			// Stamina never exceeds 100, whatever the floor.
			gabriel.Stamina = minProperty < 100 ? GameMath.Rand(minProperty, 100) : 100;
			gabriel.Force = GameMath.Rand(minProperty, maxProperty);
			gabriel.Intelligence = GameMath.Rand(minProperty, maxProperty);
			gabriel.Morality = GameMath.Rand(minProperty, maxProperty);
			gabriel.Status = GeneralStatus.Hidden;
			gabriel.ClearSkill();
			// Two valid skills carrying the Seventh flag are picked; super skills are allowed only
			// when the floor exceeds 100.
			var skills = GameMath.RandomItems(GameData.GetAllSkills().Where(s => s.IsValid && s.Type.HasFlag(SkillType.Seventh) && (minProperty > 100 || !s.IsSuper)), 2);
			foreach(var newSkill in skills)
			{
				gabriel.AddSkill(newSkill.Id);
			}
			// The weapon is any non-armor equipment, and weapon adaption follows the chosen
			// weapon's type.
			var weapon = GameMath.RandomItem(GameData.GetAllEquipments(EquipmentType.All).Where(e => e.Type != EquipmentType.Armor));
			gabriel.WeaponId = weapon.Id;
			gabriel.ArmorId = GameMath.RandomItem(GameData.GetAllEquipments(EquipmentType.Armor)).Id;
			gabriel.SetWeaponAdaption(weapon.Type);
		}
	}
}
