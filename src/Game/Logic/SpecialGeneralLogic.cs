/*
 * Reads a general's SpecialMark string and applies it at set points in play. The leading tag picks
 * the trigger: "S" at setup, "M" each month, "Y" in December, "F" after a fight, "D" after a duel,
 * and "STR" after a battle strategy. The rest of the string is a list of entries split by
 * semicolons and run in order. Entries starting with "?" are conditions; a false one stops all
 * later entries. Entries starting with ":" change stats and turn the general into God form.
 */
using System.Linq;
using Game.Data;

namespace Game.Logic
{
	public static class SpecialGeneralLogic
	{
		public static void Initialize(General general)
		{
			// Setup marks start with "S"; "STR" marks belong to ApplyAfterBattleStrategy.
			if (!general.IsSpecial || !general.SpecialMark.StartsWith("S") || general.SpecialMark.StartsWith("STR"))
			{
				return;
			}
			// Order matters. For example, "S?F>80;:I+10" raises Intelligence only if Force is
			// above 80, because the condition runs first. Entries that start with neither "?" nor
			// ":" are skipped.
			var entries = general.SpecialMark.Substring(1).Split(';');
			foreach(var specialMark in entries)
			{
				if (specialMark.StartsWith("?") && !_checkSpecialCondition(general, specialMark))
				{
					break;
				}
				if (specialMark.StartsWith(":"))
				{
					_setSpecialAbility(general, specialMark);
				}
			}
		}

		public static void ApplyMonthly(GamePlay play, System.Collections.Generic.List<GameEvent> events)
		{
			if(GameInstance.Mode == GameMode.Classic)
			{
				return;
			}
			foreach(var general in GameData.GetEmployedGenerals())
			{
				// Only Human or God forms may transform. Any other form is skipped.
				if(general.Form != GeneralForm.Human && general.Form != GeneralForm.God)
				{
					continue;
				}
				var month = play.Month;
				if(!general.IsSpecial || !(general.SpecialMark.StartsWith("M") || general.SpecialMark.StartsWith("Y")))
				{
					continue;
				}
				// "Y" marks are checked only when the month is 12.
				if(general.SpecialMark.StartsWith("Y") && month != 12)
				{
					continue;
				}
				var entries = general.SpecialMark.Substring(1).Split(';');
				foreach (var specialMark in entries)
				{
					if (specialMark.StartsWith("?") && !_checkSpecialCondition(general, specialMark))
					{
						break;
					}
					if (specialMark.StartsWith(":"))
					{
						_setSpecialAbility(general, specialMark);
					}
				}
			}
		}

		public static void ApplyAfterFight(General general, General opponent, bool win)
		{
			if (GameInstance.Mode == GameMode.Classic)
			{
				return;
			}
			if (general.Form != GeneralForm.Human && general.Form != GeneralForm.God)
			{
				return;
			}
			if (!general.IsSpecial || !general.SpecialMark.StartsWith("F"))
			{
				return;
			}
			var entries = general.SpecialMark.Substring(1).Split(';');
			foreach (var specialMark in entries)
			{
				// A bare "?WIN" or "?LOSE" has no comparison character, so if the win/lose test
				// passes, _checkSpecialCondition returns true for it.
				if (specialMark.StartsWith("?"))
				{
					var s = specialMark.Substring(1);
					// Passes only on a win where Force is not above the opponent's. For example,
					// winning with 80 against 90 continues, while winning with 95 against 90
					// stops.
					if (s.Contains("WIN") && (!win || general.Force > opponent.Force))
					{
						break;
					}
					else if (s.Contains("LOSE") && win)
					{
						break;
					}
					else if(!_checkSpecialCondition(general, specialMark))
					{
						break;
					}
				}
				if (specialMark.StartsWith(":"))
				{
					_setSpecialAbility(general, specialMark);
				}
			}
		}

		public static void ApplyAfterDuel(General general, General opponent, bool win)
		{
			if (GameInstance.Mode == GameMode.Classic)
			{
				return;
			}
			if (general.Form != GeneralForm.Human && general.Form != GeneralForm.God)
			{
				return;
			}
			if (!general.IsSpecial || !general.SpecialMark.StartsWith("D"))
			{
				return;
			}
			var entries = general.SpecialMark.Substring(1).Split(';');
			foreach (var specialMark in entries)
			{
				if (specialMark.StartsWith("?"))
				{
					var s = specialMark.Substring(1);
					// Passes only on a win by less than 20 Force. For example, 70 against 60
					// continues (70 < 80), while 85 against 60 stops.
					if (s.Contains("WIN") && (!win || general.Force >= opponent.Force + 20))
					{
						break;
					}
					else if (s.Contains("LOSE") && win)
					{
						break;
					}
					else if(!_checkSpecialCondition(general, specialMark))
					{
						break;
					}
				}
				if (specialMark.StartsWith(":"))
				{
					_setSpecialAbility(general, specialMark);
				}
			}
		}

		public static void ApplyAfterBattleStrategy(General caster, General receiver, int killAmount)
		{
			if (GameInstance.Mode == GameMode.Classic)
			{
				return;
			}
			if (killAmount <= 0 || receiver == null)
			{
				return;
			}
			if (caster.Form != GeneralForm.Human && caster.Form != GeneralForm.God)
			{
				return;
			}
			if (!caster.IsSpecial || !caster.SpecialMark.StartsWith("STR"))
			{
				return;
			}
			// Skips the three-character "STR" tag.
			var entries = caster.SpecialMark.Substring(3).Split(';');
			foreach (var specialMark in entries)
			{
				// This check runs again on every entry because an earlier ":" entry may have
				// raised Intelligence, which can stop processing partway.
				if (caster.Intelligence >= receiver.Intelligence + 20)
				{
					break;
				}
				if (specialMark.StartsWith("?") && !_checkSpecialCondition(caster, specialMark))
				{
					break;
				}
				if (specialMark.StartsWith(":"))
				{
					_setSpecialAbility(caster, specialMark);
				}
			}
		}

		/// <summary>
		/// Returns true for text with no comparison character, so unknown plain tokens pass.
		/// </summary>
		static bool _checkSpecialCondition(General general, string str)
		{
			if(!str.StartsWith("?"))
			{
				return false;
			}
			str = str.Substring(1);
			// "NG" passes only while the general is not yet God.
			if (str == "NG")
			{
				return general.Form != GeneralForm.God;
			}
			var result = true;
			if(str.Contains('>') || str.Contains('=') || str.Contains('<'))
			{
				var strs = str.Split('>', '=', '<');
				// Needs exactly one comparison character. For example, "F>=80" splits into three
				// parts and fails.
				if(strs.Length != 2)
				{
					return false;
				}
				// The comparison character sits right after the left-hand key.
				var compareChar = str[strs[0].Length];
				var num = 0;
				if(int.TryParse(strs[1], out num))
				{
					// Every key letter present must pass. For example, "FI>70" needs both Force
					// and Intelligence above 70.
					if (strs[0].Contains('S'))
					{
						result &= _compareSpecialNumber(compareChar, general.Stamina, num);
					}
					if (strs[0].Contains('F'))
					{
						result &= _compareSpecialNumber(compareChar, general.Force, num);
					}
					if (strs[0].Contains('I'))
					{
						result &= _compareSpecialNumber(compareChar, general.Intelligence, num);
					}
					if (strs[0].Contains('M'))
					{
						result &= _compareSpecialNumber(compareChar, general.Morality, num);
					}
					if (strs[0].Contains('L'))
					{
						result &= _compareSpecialNumber(compareChar, general.Level, num);
					}
					// OC, WG and EQ ignore the comparison character and treat the number as an ID.
					// OC needs the general employed, with Army 0, and the only general in that
					// city.
					if (strs[0].Contains("OC"))
					{
						var city = GameData.GetCityById((short)num);
						if (city != null)
						{
							result &= general.CityId == city.Id && general.Status == GeneralStatus.Employed && general.Army == 0 && city.GetGenerals().Length == 1;
						}
						else
						{
							result = false;
						}
					}
					if(strs[0].Contains("WG"))
					{
						var otherGen = GameData.GetGeneralById((short)num);
						if(otherGen != null)
						{
							result &= general.CityId == otherGen.CityId && general.Status == GeneralStatus.Employed && otherGen.Status == GeneralStatus.Employed;
						}
						else
						{
							result = false;
						}
					}
					if (strs[0].Contains("%"))
					{
						// A fresh random roll from 0 to 99 is made on each check.
						result &= _compareSpecialNumber(compareChar, GameMath.Rand(0, 99), num);
					}
					if(strs[0].Contains("EQ"))
					{
						result &= general.WeaponId == num || general.ArmorId == num;
						// This check has a side effect: a matching weapon sets the weapon
						// adaption.
						if(result && general.WeaponId == num)
						{
							general.SetWeaponAdaption(general.GetWeapon().Type);
						}
					}
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		static bool _compareSpecialNumber(char compareChar, int left, int right)
		{
			// Any character other than '>' or '<' means equality.
			if (compareChar == '>')
			{
				return left > right;
			}
			else if (compareChar == '<')
			{
				return left < right;
			}
			return left == right;
		}

		static void _setSpecialAbility(General general, string str)
		{
			if(!str.StartsWith(":"))
			{
				return;
			}
			str = str.Substring(1);
			// A negative literal such as "F=-5" splits into three parts, and the entry is ignored.
			var strs = str.Split('=', '+', '-', '*', '/');
			if (strs.Length != 2)
			{
				return;
			}
			var operatorChar = str[strs[0].Length];
			// Each matched stat calls _getSpecialNumber on its own, so a range rolls a separate
			// value for each stat.
			if (strs[0].Contains('S'))
			{
				general.Stamina = _setSpecialNumber(operatorChar, general.Stamina, _getSpecialNumber(strs[1]));
			}
			if (strs[0].Contains('F'))
			{
				general.Force = _setSpecialNumber(operatorChar, general.Force, _getSpecialNumber(strs[1]));
			}
			if (strs[0].Contains('I'))
			{
				general.Intelligence = _setSpecialNumber(operatorChar, general.Intelligence, _getSpecialNumber(strs[1]));
			}
			if (strs[0].Contains('M'))
			{
				general.Morality = _setSpecialNumber(operatorChar, general.Morality, _getSpecialNumber(strs[1]));
			}
			// Promotion happens even when no stat letter matched. Because of the God check,
			// ApplySpecialGeneralToGod runs only on the first transformation.
			if (general.Form != GeneralForm.God)
			{
				general.Form = GeneralForm.God;
				SkillLogic.ApplySpecialGeneralToGod(general);
			}
		}

		static int _setSpecialNumber(char operatorChar, int old, int val)
		{
			if(operatorChar == '+')
			{
				return old + val;
			}
			else if(operatorChar == '-')
			{
				return old - val;
			}
			else if (operatorChar == '*')
			{
				return old * val;
			}
			else if (operatorChar == '/')
			{
				// This is integer division, which truncates. For example, 75/2 gives 37.
				return old / val;
			}
			// '=' and any unknown operator replace the old value.
			return val;
		}

		static int _getSpecialNumber(string numStr)
		{
			var result = 0;
			// "a~b" gives a random number from a to b; any parts after the second are ignored.
			// int.Parse throws a FormatException on text that is not a number.
			if (numStr.Contains('~'))
			{
				var strs = numStr.Split('~');
				var min = int.Parse(strs[0]);
				var max = int.Parse(strs[1]);
				result = GameMath.Rand(min, max);
			}
			else
			{
				result = int.Parse(numStr);
			}
			return result;
		}
	}
}
