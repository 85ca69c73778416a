/*
 * Keeps static setup state for a player-made kingdom: a ruler, a starting neutral city and two
 * helper generals. CreateCustomInfo opts into a designed ruler. Generate then either builds a new
 * General from that design or picks an unemployed, non-advanced existing general and calls
 * Shuffle. Shuffle rerolls the city, the helpers and any design stats. ClearAll resets everything
 * and also runs from the static constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using GameFramework;

namespace Game.Logic
{
	public static class CustomKingdomLogic
	{
		static CustomKingdomLogic()
		{
			ClearAll();
		}

		public static General CustomizedKing
		{
			get;
			private set;
		}

		public static CustomGeneral CustomInfo
		{
			get;
			private set;
		}

		public static General[] AssitantGenerals
		{
			get;
			private set;
		}

		public static City MainCity
		{
			get;
			private set;
		}

		public static void Generate()
		{
			if (CustomInfo != null)
			{
				// New custom ids continue from the highest existing custom id, or start at the
				// configured minimum when no custom general exists yet.
				var lastCustom = GameData.GetAllGenerals().Where(g => g.IsCustom).OrderByDescending(g => g.Id).FirstOrDefault();
				var customId = lastCustom == null ? GameParams.GENERAL_CUSTOM_ID_MIN : lastCustom.Id + 1;
				CustomizedKing = new General((short)customId, CustomInfo.Name, CustomInfo.Sex, CustomInfo.Stamina, CustomInfo.Force, CustomInfo.Intelligence, CustomInfo.Morality, (short)CustomInfo.AvatarId, CustomInfo.WeaponType, CustomInfo.ArmyType);
			}
			else
			{
				var availableGenerals = GameData.GetAllGenerals().Where(g => g.Status != GeneralStatus.Employed && !g.IsAdvanced).ToList();
				CustomizedKing = GameMath.RandomItem(availableGenerals);
				Shuffle();
			}
		}

		public static void Shuffle()
		{
			if (CustomInfo != null)
				CustomInfo.Shuffle();
			var availableGenerals = GameData.GetAllGenerals().Where(g => g.Status != GeneralStatus.Employed && !g.IsAdvanced).ToList();
			// Removing the chosen ruler from the pool keeps it from also being drawn as one of the
			// two helpers.
			if (CustomizedKing != null)
				availableGenerals.Remove(CustomizedKing);
			var availableCities = GameData.GetAllCities().Where(c => c.KingdomId == KingdomId.Neutral);
			MainCity = GameMath.RandomItem(availableCities);
			AssitantGenerals = GameMath.RandomItems(availableGenerals, 2);
		}

		public static void ClearGeneral()
		{
			CustomizedKing = null;
		}

		public static void ClearAll()
		{
			CustomInfo = null;
			ClearGeneral();
			AssitantGenerals = new General[0];
			MainCity = null;
		}

		public static void CreateCustomInfo()
		{
			if (CustomInfo == null)
				CustomInfo = new CustomGeneral();
		}
	}

}
