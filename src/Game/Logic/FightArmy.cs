/*
 * Represents one side's army inside a single fight, linked to its BattleArmy and general. The
 * constructor sets the Goose formation, empty unit and strategy lists, and one DamageRate per unit
 * type. GenerateUnits turns the general's stamina and soldier count into FightUnits placed on
 * formation points: the general unit comes first, then the soldier units in the order they were
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    public class FightArmy
    {
        public FightArmy(Fight fight, BattleArmy army, FightSide side)
        {
            CurrentFight = fight;
            BattleArmy = army;
            Side = side;
            Format = FightFormat.Goose;
            Units = new List<FightUnit>();
            Strategies = new List<FightStrategyInfo>();
            UnitDamageRate = new Dictionary<FightUnitType, DamageRate>();
            // Relies on the FightUnitType values from General to Infantry being contiguous, and
            // gives each type its own DamageRate.
            for (FightUnitType type = FightUnitType.General; type <= FightUnitType.Infantry; type++)
            {
                UnitDamageRate.Add(type, new DamageRate());
            }
        }

        public Fight CurrentFight { get; private set; }
        public FightSide Side { get; private set; }
        public FightFormat Format { get; set; }
        public BattleArmy BattleArmy { get; private set; }
        public FightArmy OpponentArmy
        {
            get { return CurrentFight.GetArmyBySide(FightLogic.GetOpponentSide(Side)); }
        }

        public GeneralWrapper General
        {
            get { return this.BattleArmy.General; }
        }

        private FightUnit _leader;
        public FightUnit Leader
        {
            get { return _leader; }
            set { _leader = value; }
        }

        private int _strategyPoint;
        public int StrategyPoint
        {
            get { return _strategyPoint; }
            set { _strategyPoint = value; }
        }

        public Dictionary<FightUnitType, DamageRate> UnitDamageRate { get; private set; }
        public List<FightUnit> Units { get; private set; }
        public List<FightStrategyInfo> Strategies { get; set; }

        /// <summary>
        /// Format must be set before this call, because the formation points depend on it and on
        /// the corps' AI flag. Units is rebuilt from scratch.
        /// </summary>
        public void GenerateUnits()
        {
            int index = 0;
            Units.Clear();
            GeneralWrapper general = this.BattleArmy.General;
            Point[] points = CoreMethod.Fight_GetFormatPoints(Format, this.BattleArmy.Corps.IsAI);
            // The general unit's amount is the general's current stamina, not a soldier count.
            FightUnit generalUnit = new FightUnit(this, FightUnitType.General, general.CurrentStamina);
            generalUnit.Index = index;
            generalUnit.Location = points[0];
            this.Leader = generalUnit;
            Units.Add(generalUnit);
            index++;
            
            Queue<FightUnit> queue = new Queue<FightUnit>();
            int soldier = general.Army;
            int unitAmount = GameParams.GENERAL_UNIT_AMOUNT;

            // A defender fighting in a castle uses the base per-type counts with no skill
            // adjustment.
            bool inCastle = Side == FightSide.Defender && CurrentFight.InCastle;
            Dictionary<FightUnitType, int> amountByType = CoreMethod.Fight_GetUnitCountByType(general, inCastle);
            if (!inCastle)
            {
                SkillLogic.ApplyFightUnitAmount(this, amountByType);
            }

            // Types run from Infantry down to Cavary. The loop stops early once the soldiers run
            // out, and each type gets at most its typeCount units.
            for (FightUnitType type = FightUnitType.Infantry; type >= FightUnitType.Cavary; type--)
            {
                if (soldier == 0)
                {
                    break;
                }
                int typeCount = amountByType[type];
                if (typeCount == 0)
                {
                    continue;
                }
                int rest = soldier % unitAmount;
                int fullUnits = soldier / unitAmount;
                // With a unit size of 100, 250 soldiers and a typeCount of 5, there are 2 full
                // units (fewer than 5) and a rest of 50. That gives one 50 unit, then two 100
                // units, leaving 0. With a typeCount of 2 instead, it builds two 100 units and
                // passes 50 soldiers on to the next type.
                if (fullUnits < typeCount && rest > 0)
                {
                    queue.Enqueue(new FightUnit(this, type, rest));
                    soldier -= rest;
                }
                int count = Math.Min(fullUnits, typeCount);
                for (int i = 0; i < count; i++)
                {
                    queue.Enqueue(new FightUnit(this, type, unitAmount));
                }
                soldier -= count * unitAmount;
            }

            // Units get indices 1 onward in build order, so points must hold at least as many
            // entries as there are units.
            while (queue.Count > 0)
            {
                FightUnit unit = queue.Dequeue();
                unit.Index = index;
                unit.Location = points[index];
                Units.Add(unit);
                index++;
            }
        }
    }
}
