/*
 * Holds one strategy record: a unit type and strategy fixed at construction, plus a turn count
 * callers may change.
 */
using System;

namespace Game.Logic
{
	public class FightStrategyInfo
	{
		public FightStrategyInfo(FightUnitType unitType, FightStrategy stragegy, Int32 turns)
		{
			this.UnitType = unitType;
			this.Strategy = stragegy;
			this.Turns = turns;
		}

		public FightUnitType UnitType
		{
			get;
			private set;
		}

		public FightStrategy Strategy
		{
			get;
			private set;
		}

		public Int32 Turns
		{
			get;
			set;
		}
	}
}
