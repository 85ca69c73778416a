/*
 * Combines a General record with a list of buffs to give effective attributes, each being the base
 * value plus the summed buff deltas, clamped to a range. Current stamina and army are held locally
 * and written back to the General unless IsVisual is set, so a preview can change them without
 * touching the record. SaveBuffs takes a snapshot of the buff list, and LoadBuffs later restores
 * that snapshot, plus any newer buffs marked Keep.
 */
namespace Game.Logic
{
	using Data;
	using System.Collections.Generic;
	using System.Linq;

	public class GeneralWrapper
	{
		/// <summary>
		/// Upper bound for Force, Intelligence and Morality; Activity, Stamina and Loyal stop at
		/// 100 instead.
		/// </summary>
		static readonly int WRAPPER_MAX_PROPERTY = 255;

		int _currentStamina;
		int _army;
		GeneralBuff[] _prevBuffs;
		List<GeneralBuff> Buffs;

		public GeneralWrapper( General general, List<GeneralBuff> buffs, bool ai )
		{
			Data = general;
			IsAI = ai;
			Buffs = buffs;
			IsVisual = false;
			_currentStamina = general.CurrentStamina;
			_army = general.Army;
			_prevBuffs = new GeneralBuff[0];

			// Equipment Buff
			EquipmentLogic.ApplyExtraPropertyForGeneralWrapper( general.GetArmor(), this );
			// Runs after Data and Buffs are assigned, since the wrapper itself is passed in.
			EquipmentLogic.ApplyExtraPropertyForGeneralWrapper( general.GetWeapon(), this );
		}

		public General Data { get; private set; }
		public bool IsAI { get; private set; }
		/// <summary>
		/// 如果是视图，不改变实际数据（General.CurrentStamina）
		/// </summary>
		/// <value><c>true</c> if is visual; otherwise, <c>false</c>.</value>
		public bool IsVisual { get; set; }

		public int Activity
		{
			get { return GameMath.Clamp( Data.Activity + Buffs.Sum( b => b.Activity ), 1, 100 ); }
		}

		public int Level
		{
			get { return GameMath.Clamp( Data.Level + Buffs.Sum( b => b.Level ), 1, GameParams.GENERAL_MAX_LEVEL ); }
		}

		public int Force
		{
			get { return GameMath.Clamp( Data.Force + Buffs.Sum( b => b.Force ), 1, WRAPPER_MAX_PROPERTY ); }
		}

		public int Intelligence
		{
			get { return GameMath.Clamp( Data.Intelligence + Buffs.Sum( b => b.Intelligence ), 1, WRAPPER_MAX_PROPERTY ); }
		}

		public int Stamina
		{
			get { return GameMath.Clamp( Data.Stamina + Buffs.Sum( b => b.Stamina ), 1, 100 ); }
		}

		public int Morality
		{
			get { return GameMath.Clamp( Data.Morality + Buffs.Sum( b => b.Morality ), 1, WRAPPER_MAX_PROPERTY ); }
		}

		public int Loyal
		{
			get { return GameMath.Clamp( Data.Loyal + Buffs.Sum( b => b.Loyal ), 1, 100 ); }
		}

		public int CurrentStamina
		{
			get
			{
				// Outside a preview, the getter picks up changes made directly on Data; in a
				// preview the local value may drift from it.
				if ( _currentStamina != Data.CurrentStamina && !IsVisual )
					_currentStamina = Data.CurrentStamina;
				return _currentStamina;
			}
			set
			{
				// The cap is the buffed Stamina: with Stamina 80, setting 120 stores 80.
				_currentStamina = GameMath.Clamp( value, 0, Stamina );
				if ( !IsVisual )
					Data.CurrentStamina = _currentStamina;
			}
		}

		public int Army
		{
			get { return _army; }
			set
			{
				_army = GameMath.Clamp( value, 0, GameParams.GENERAL_MAX_ARMY );
				if ( !IsVisual )
					Data.Army = _army;
			}
		}

		/// <summary>
		/// 兵力很低
		/// </summary>
		public bool IsWeak()
		{
			// Force 50 with a roll of 20 gives a threshold of 230, so an army of 220 counts as
			// weak.
			return Army < 300 - Force - GameMath.Rand( 0, Force );
		}

		/// <summary>
		/// 兵力很低
		/// </summary>
		public bool IsAlone()
		{
			return Army < 100 - GameMath.Rand( 0, Force );
		}

		/// <summary>
		/// 体力很低
		/// </summary>
		public bool IsDying()
		{
			// Force 60 with a roll of 0 gives 24, but Stamina 30 caps the threshold at 20.
			return CurrentStamina <= GameMath.Min(
				20 + (100 - Force) / 10 + GameMath.Rand( -5, 5 ),
				Stamina * 2 / 3 );
		}

		public void Full()
		{
			Army = GameParams.GENERAL_MAX_ARMY;
			CurrentStamina = Stamina;
		}

		public void Restore()
		{
			CurrentStamina = Stamina;
		}

		public GeneralBuff AddBuff( short generalId, BuffSource source, short sourceId, BuffType type, bool keep = false )
		{
			// Buffs are unique per source and sourceId; for an existing match, type and keep are
			// ignored.
			var buff = GetBuff( source, sourceId );
			if ( buff == null )
			{
				buff = new GeneralBuff( generalId, source, sourceId, type );
				buff.Keep = keep;
				Buffs.Add( buff );
			}
			return buff;
		}

		public void SaveBuffs()
		{
			_prevBuffs = Buffs.ToArray();
		}

		public void LoadBuffs()
		{
			// Only buffs added since SaveBuffs and flagged Keep survive; they follow the restored
			// snapshot.
			var keptBuffs = Buffs.Except( _prevBuffs ).Where( b => b.Keep ).ToArray();
			Buffs.Clear();
			Buffs.AddRange( _prevBuffs );
			Buffs.AddRange( keptBuffs );
		}

		GeneralBuff GetBuff( BuffSource source, short sourceId )
		{
			return Buffs.FirstOrDefault( b => b.Source == source && b.SourceId == sourceId );
		}

		public bool HasBuff( BuffSource source, short sourceId )
		{
			return GetBuff( source, sourceId ) != null;
		}

		public void ClearBuffByGeneral( short generalId )
		{
			// Drops every buff tied to that general, whatever its source.
			Buffs.RemoveAll( b => b.GeneralId == generalId );
		}

		public void ClearBuffBySourceId( BuffSource source, short sourceId )
		{
			Buffs.RemoveAll( b => b.Source == source && b.SourceId == sourceId );
		}
	}
}
