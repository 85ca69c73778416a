/*
 * Reads a skill's semicolon-separated Condition string, where each token is a prefix followed by
 * an integer. The same tokens decide whether a general meets the skill's requirements and are
 * rendered as bracketed text after the skill description. AdaptSkill combines a skill's own Adapt
 * id test with those requirements, and every other SkillLogic hook calls it before applying an
 * effect. The static fields declared here hold duel and fight state that later hooks read and
 * overwrite from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Data;

namespace Game.Logic
{
	public static partial class SkillLogic
	{
		/// <summary>
		/// Last current stamina seen for each duel side, in slot 0 or 1, compared turn to turn by
		/// the skill 77 check.
		/// </summary>
		private static int[] _duelSideStaminas = new int[2];
		/// <summary>
		/// Defenders that have already used the once-per-duel skill 48 save; cleared at the start
		/// of every duel.
		/// </summary>
		private static List<General> _duelUsedSkillGenerals = new List<General>();
		/// <summary>
		/// Running damage total per fight side toward the skill 98 threshold of 200; Init resets
		/// both sides to 0.
		/// </summary>
		private static Dictionary<FightSide, int> _fightKillArmy = new Dictionary<FightSide, int>();
		/// <summary>
		/// Army amount per fight side recorded on the previous turn, read by the skill 87 check.
		/// </summary>
		private static int[] _fightTotalArmies = new int[2];

		/// <summary>
		/// Every token must hold, since each check ANDs into use; a prefix with no check here, such
		/// as R, leaves the result unchanged, and a suffix that is not a number makes int.Parse
		/// throw. Example: "L5;BW3" needs Level &gt;= 5 and BattleWin &gt;= 3.
		/// </summary>
		public static bool CanUseByGeneral(this Skill skill, General general)
		{
			var matches = skill.Condition.Split(';');
			var use = true;
			foreach (var match in matches)
			{
				if (match.StartsWith("L"))
				{
					var level = int.Parse(match.Substring(1));
					use &= general.Level >= level;
				}
				// For a general of an AI kingdom the loop ends after the first token, so only a
				// level token written first is enforced and every career condition is skipped.
				if (KingdomLogic.IsAI(general.GetKingdom()))
				{
					break;
				}
				if (match.StartsWith("EX"))
				{
					var experience = int.Parse(match.Substring(2));
					// Experience is compared in hundreds, so EX3 needs at least 300 experience.
					use &= general.Experience / 100 >= experience;
				}
				if (match.StartsWith("SK"))
				{
					var skKiller = int.Parse(match.Substring(2));
					use &= general.Career.ArmyKillByStategy >= skKiller;
				}
				if (match.StartsWith("SS"))
				{
					var skSuccess = int.Parse(match.Substring(2));
					use &= general.Career.StrategySuccess >= skSuccess;
				}
				if (match.StartsWith("BW"))
				{
					var battleWin = int.Parse(match.Substring(2));
					use &= general.Career.BattleWin >= battleWin;
				}
				if (match.StartsWith("AK"))
				{
					var akKiller = int.Parse(match.Substring(2));
					use &= general.Career.ArmyKillByFight >= akKiller;
				}
				if (match.StartsWith("DW"))
				{
					var dwWin = int.Parse(match.Substring(2));
					use &= general.Career.DuelWin >= dwWin;
				}
			}

			return use;
		}

		/// <summary>
		/// Builds one bracketed label per recognised token, in condition order, and appends them
		/// after the description and a newline; R tokens add no label.
		/// </summary>
		public static string GetFullDescription(this Skill skill)
		{
			var matches = skill.Condition.Split(';');
			var des = new StringBuilder();
			foreach (var match in matches)
			{
				if (match.StartsWith("L"))
				{
					var level = int.Parse(match.Substring(1));
					des.AppendFormat("[{0}级]", level);
				}
				if (match.StartsWith("EX"))
				{
					var experience = int.Parse(match.Substring(2));
					des.AppendFormat("[{0}经验]", experience);
				}
				if (match.StartsWith("SK"))
				{
					var skKiller = int.Parse(match.Substring(2));
					des.AppendFormat("[计策杀人{0}]", skKiller);
				}
				if (match.StartsWith("SS"))
				{
					var skSuccess = int.Parse(match.Substring(2));
					des.AppendFormat("[计策成功{0}]", skSuccess);
				}
				if (match.StartsWith("BW"))
				{
					var battleWin = int.Parse(match.Substring(2));
					des.AppendFormat("[战役胜利{0}]", battleWin);
				}
				if (match.StartsWith("AK"))
				{
					var akKiller = int.Parse(match.Substring(2));
					des.AppendFormat("[白兵杀人{0}]", akKiller);
				}
				if (match.StartsWith("DW"))
				{
					var dwWin = int.Parse(match.Substring(2));
					des.AppendFormat("[单挑胜利{0}]", dwWin);
				}
			}

			return skill.Description + "\n" +  des.ToString();
		}

		/// <summary>
		/// Returns the number after the first R token, or 0 when there is none; the range checks
		/// that use it compare grid distance with this value.
		/// </summary>
		public static int GetRange(this Skill skill)
		{
			var value = skill.Condition.Split(';').Where(s => s.StartsWith("R")).FirstOrDefault();

			return value == null ? 0 : int.Parse(value.Substring(1));
		}

		/// <summary>
		/// Overloads check a single general, any general in an array, or return the first matching
		/// general through out, which is null when no general matches.
		/// </summary>
		public static bool AdaptSkill(this General general, short id)
		{
			return general.Skills.Any(s => s.Adapt(id) && s.CanUseByGeneral(general));
		}

		public static bool AdaptSkill(this General[] generals, short id)
		{
			return generals.Any(g => g.AdaptSkill(id));
		}

		public static bool AdaptSkill(this General[] generals, short id, out General general)
		{
			general = generals.FirstOrDefault(g => g.AdaptSkill(id));

			return general != null;
		}

		/// <summary>
		/// Type is treated as flags: a skill qualifies when it shares any bit with type and passes
		/// its conditions, and results are sorted by Score, highest first.
		/// </summary>
		public static Skill[] GetAvailableSkillsByType(this General general, SkillType type)
		{
			return general.Skills.Where(s => (s.Type & type) > 0 && s.CanUseByGeneral(general)).OrderByDescending(s => s.Score).ToArray();
		}
	}
}
