/*
 * Holds a player-designed general and rolls its random stats. Both constructors set name, sex and
 * avatar before rolling, because the roll reads those values to pick a bonus.
 */
using System;
using Game.Data;

namespace Game.Logic
{
	public class CustomGeneral
	{
		public CustomGeneral()
		{
			Name = string.Empty;
			Sex = GeneralSex.Man;
			AvatarId = GameParams.GENERAL_CUSTOM_AVATAR_MAN_MIN;
			ShuffleProperties();
		}

		private CustomGeneral(string name, GeneralSex sex, int avatarId)
		{
			Name = name;
			Sex = sex;
			AvatarId = avatarId;
			ShuffleProperties();
		}

		public string Name
		{
			get;
			set;
		}

		public GeneralSex Sex
		{
			get;
			set;
		}

		public int AvatarId
		{
			get;
			set;
		}

		public int Stamina
		{
			get;
			set;
		}

		public int Force
		{
			get;
			set;
		}

		public int Intelligence
		{
			get;
			set;
		}

		public int Morality
		{
			get;
			set;
		}

		public EquipmentType WeaponType
		{
			get;
			set;
		}

		public ArmyType ArmyType
		{
			get;
			set;
		}

		/// <summary>
		/// Each of the four stats is a random value between 1 and the difficulty limit, plus a
		/// shared bonus, clamped back into that range. Being a woman adds 5, and two avatar ids add
		/// 10. A name containing either listed string replaces the bonus with 100 or -100, and the
		/// second check wins if both match. For example, with a limit of 100, a roll of 98 plus 5
		/// clamps to 100.
		/// </summary>
		private void ShuffleProperties(int add = 0)
		{
			var minValue = 1;
			var maxValue = GameDifficulty.CustomGeneralPropertyLimit;
			if (Sex == GeneralSex.Woman)
				add += 5;
			if (AvatarId == 1103 || AvatarId == 1207)
				add += 10;
			if (Name.IndexOf("艾弗森") > -1)
				add = 100;
			if (Name.IndexOf("蘑菇") > -1)
				add = -100;
			Stamina = GameMath.Clamp(GameMath.Rand(minValue, maxValue) + add, minValue, maxValue);
			Force = GameMath.Clamp(GameMath.Rand(minValue, maxValue) + add, minValue, maxValue);
			Intelligence = GameMath.Clamp(GameMath.Rand(minValue, maxValue) + add, minValue, maxValue);
			Morality = GameMath.Clamp(GameMath.Rand(minValue, maxValue) + add, minValue, maxValue);
			WeaponType = (EquipmentType)GameMath.Rand((byte)EquipmentType.Sword, (byte)EquipmentType.Spear);
			ArmyType = (ArmyType)GameMath.Rand((int)ArmyType.Plain, (int)ArmyType.Navy);
			// This avatar's Force ends at 1 whatever the roll and bonus were.
			if (AvatarId == 1227)
				Force = 1;
		}

		public void Shuffle()
		{
			ShuffleProperties();
		}
	}
}
