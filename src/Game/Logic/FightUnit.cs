/*
 * Represents one unit on the fight map, such as the general or a soldier group. The constructor
 * faces it along the army's forward direction and starts it Active, Idle and waiting. The Amount
 * setter clamps the value, mirrors it into the general's stamina for the general unit, and marks
 * the unit Dead at zero. AttackRange and ActionCount start from a base value that SkillLogic can
 * change.
 */
using System;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    public class FightUnit
    {
        public FightUnit(FightArmy army, FightUnitType type, int amount)
        {
            Army = army;
            Type = type;
            // Writing the field directly skips the clamp, the stamina sync and the Dead check. A
            // unit built with amount 0 therefore starts Active.
            _amount = amount;
            Direction = FightArmyLogic.GetForwardDirection(army);
            Status = FightUnitStatus.Active;
            Action = FightUnitAction.Idle;
            Command = FightCommand.Wait;
            Prepare = InAction = false;
            Hurting = false;
            Casting = false;
        }

        public int Index { get; set; }
        public FightArmy Army { get; private set; }
        public Point Location { get; set; }
        public Point TargetLocation { get; set; }
        public FightUnitType Type { get; private set; }

        private int _amount;
        public int Amount
        {
            get { return _amount; }
            set
            {
                _amount = GameMath.Clamp(value, 0, 100);
                // For the general unit, stamina is written only when it differs from the clamped
                // amount.
                if (Type == FightUnitType.General && _amount != Army.General.CurrentStamina)
                {
                        Army.General.CurrentStamina = _amount;
                }
                // Dead is set here but never reset, so raising Amount later does not revive the
                // unit.
                if (_amount <= 0)
                {
                    Status = FightUnitStatus.Dead;
                }
            }
        }

        public FightUnitStatus Status { get; set; }
        public FightUnitAction Action { get; set; }
        public FightUnitDirection Direction { get; set; }
        public FightCommand Command { get; set; }

        public int AttackRange 
        {
            get
            {
                // Skills adjust the base range first. The LongBow bonus applies only if the range
                // is still above 1, so a melee unit gets it only when a skill has raised its
                // range.
                int range = Type == FightUnitType.Archer ? GameParams.FIGHT_ARCHER_RANGE : 1;

                SkillLogic.ApplyFightUnitAttackRange(this, ref range);
                if (FightArmyLogic.HasStrategy(Army, FightStrategy.LongBow) && range > 1)
                {
                    range += GameParams.FIGHT_ARCHER_LONGBOW_RANGE;
                }
                return range;
            }
        }

        public FightUnit TargetUnit { get; set; }
        public int ActionCount
        {
            get
            {
                // General units share the cavalry action count, and every other type starts at 1.
                int count = (Type == FightUnitType.General || Type == FightUnitType.Cavary) ? GameParams.FIGHT_CAVERY_ACTION_COUNT : 1;

                SkillLogic.ApplyFightUnitActionCount(this, ref count);

                return count;

            }
        }

        public int Priority 
        {
            // For example, side 1, type 2 and index 3 give 100 + 2000 + 3 = 2103. Type outweighs
            // side and index while side×100 + index stays below 1000.
            get { return ((int)Army.Side) * 100 + (int)Type * 1000 + Index; }
        }

        public bool Hurting { get; set; }

        public bool InAction { get; set; }

        public int CurrentAction { get; set; }

        public bool Prepare { get; set; }


        public bool Casting { get; set; }
    }
}
