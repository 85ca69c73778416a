/*
 * Decides and carries out each fight unit's turn. PerformCommand sets Action, Direction and
 * TargetUnit or TargetLocation from the unit's Command, and the other extension methods apply
 * attack and bomb damage, give a unit's flee column and charge arrow gold. Targeting and stepping
 * come from FightFieldLogic, and the shared battle state is read from FightLogic.Current. Units
 * whose Status is Dead or Flee are skipped by PerformCommand and by FindBestTarget.
 */
using Game.Core;
using Game.Data;
using System.Linq;

namespace Game.Logic
{
    public static class FightUnitLogic
    {
        /// <summary>
        /// Action is reset to Idle on each call, so a unit that finds neither a target nor a valid
        /// step stays idle this turn. Attacking comes before moving: Forward, Wait, Surround and
        /// Defence all try FindBestTarget first, and Surround passes true to leave enemy generals
        /// out.
        /// </summary>
        public static void PerformCommand(this FightUnit unit)
        {
            if (unit.Status == FightUnitStatus.Dead || unit.Status == FightUnitStatus.Flee)
                return;
            bool isAi = unit.Army.BattleArmy.Corps.IsAI;
            bool inCastle = FightLogic.Current.InCastle;
            bool forward = unit.Army.Side == FightSide.Attacker;
            FightArmy enemyArmy = forward ? FightLogic.Current.Defender : FightLogic.Current.Attacker;
            FightUnit enemyLeader = enemyArmy.Leader;
            FightArmy myArmy = forward ? FightLogic.Current.Attacker : FightLogic.Current.Defender;
            FightUnit myLeader = myArmy.Leader;
            FightUnitDirection dir = FightArmyLogic.GetForwardDirection(unit.Army);
            FightUnitDirection backDir = FightArmyLogic.GetBackwardDirection(unit.Army);
            // enableTrick needs a difficulty above General and a Rate roll on the army general's
            // Intelligence out of 100.
            bool enableTrick = GameDifficulty.HigherThanGeneral && GameMath.Rate(myArmy.BattleArmy.General.Intelligence, 100);
            unit.Action = FightUnitAction.Idle;
            bool attackSelf;
            // The skill hook runs before targeting; its attackSelf output makes FindBestTarget
            // search the unit's own army.
            SkillLogic.ApplyFightPerformCommand(unit, out attackSelf);
            if (unit.Command == FightCommand.Forward ||
                unit.Command == FightCommand.Wait ||
                unit.Command == FightCommand.Surround ||
                unit.Command == FightCommand.Defence)
            {
                FightUnit target = FightFieldLogic.FindBestTarget(unit, unit.Command == FightCommand.Surround, 0, attackSelf);
                if (target != null)
                {
                    unit.Direction = FightFieldLogic.GetDirection(unit.Location, target.Location);
                    unit.Action = FightUnitAction.Attack;
                    unit.TargetUnit = target;
                }
            }
            if (unit.Action == FightUnitAction.Attack) return;
            // A general whose army has the Stop strategy holds its position when it has nothing to
            // attack.
            if (unit.Type == FightUnitType.General)
            {
                if (FightArmyLogic.HasStrategy(unit.Army, FightStrategy.Stop))
                    return;
            }
            // Wait has no case here, so a waiting unit attacks but never moves.
            switch (unit.Command)
            {
                case FightCommand.Forward:
                case FightCommand.Surround:
                case FightCommand.Defence:
                    // Defence steps toward the own leader, preferring the backward side; Forward
                    // and Surround step toward the enemy leader, preferring the forward side.
                    Point where = unit.Command == FightCommand.Defence ? FightFieldLogic.FindTowardLocation(unit, myLeader.Location, backDir) : FightFieldLogic.FindTowardLocation(unit, enemyLeader.Location, dir);
                    if (where != null)
                    {                        
                        bool move = true;
                        var enemies = FightFieldLogic.GetUnitsByDistance(where, 1);
                        // AI cavalry outside a castle, with enableTrick and CurrentAction equal to
                        // 1, holds back when the step would bring it within distance 1 of an
                        // enemy, ignoring archers on the cavalry's current row.
                        if (!inCastle && isAi && enableTrick && unit.Type == FightUnitType.Cavary)
                        {
                            if (unit.CurrentAction == 1 && enemies.Any(u => u.Army.Side != unit.Army.Side && !(u.Type == FightUnitType.Archer && u.Location.Y == unit.Location.Y)))
                            {
                                move = false;
                            }
                        }
                        if (move)
                        {
                            unit.Direction = FightFieldLogic.GetDirection(unit.Location, where);
                            unit.Action = FightUnitAction.Move;
                            unit.TargetLocation = where;
                        }
                    }
                    break;
                case FightCommand.Flee:
                    Point escape = unit.GetFleeLocation();
                    // Reaching the flee column sets Status to Flee, which drops the unit from
                    // later commands and targeting.
                    if (unit.Location == escape)
                    {
                        unit.Status = FightUnitStatus.Flee;
                    }
                    else
                    {
                        Point fleePoint = FightFieldLogic.FindTowardLocation(unit, escape, backDir);
                        if (fleePoint != null)
                        {
                            unit.Direction = FightFieldLogic.GetDirection(unit.Location, fleePoint);
                            unit.Action = FightUnitAction.Move;
                            unit.TargetLocation = fleePoint;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Amount gets no lower bound; Hurting is set only for positive damage, so zero damage
        /// clears it.
        /// </summary>
        public static void Hurt(this FightUnit defender, int damage)
        {
            defender.Amount -= damage;
            defender.Hurting = damage > 0;
        }
        public static void AttackTarget(this FightUnit attacker)
        {
            FightUnit defender = attacker.TargetUnit;
            // A general attacking a general deals no damage here; it adds the Challenge strategy
            // for generals to the defender's army instead.
            if (attacker.Type == FightUnitType.General && defender.Type == FightUnitType.General)
            {
                FightArmyLogic.AddStrategy(defender.Army, FightUnitType.General, FightStrategy.Challenge, 1);
            }
            else
            {
                int defenderDamage = 0;
                int attackerDamage = 0;
                CoreMethod.Fight_GetDamage(attacker, defender, out defenderDamage, out attackerDamage);
                defender.Hurt(defenderDamage);
                // Both sides take damage from one exchange: defenderDamage to the defender,
                // attackerDamage back to the attacker.
                attacker.Hurt(attackerDamage);
            }
        }
        /// <summary>
        /// Hits every active unit of either side in the 3x3 block centred two tiles ahead: facing
        /// right from (3,4), the block spans X 4 to 6 and Y 3 to 5, clipped to the field. The
        /// attacker is set back to Idle afterwards.
        /// </summary>
        public static void BombTarget(this FightUnit attacker)
        {
            FightUnitDirection dir = FightArmyLogic.GetForwardDirection(attacker.Army);
            Point center = attacker.Location + (dir == FightUnitDirection.Left ? Point.Left : Point.Right) * 2;
            var squares = FightFieldLogic.GetSquarePoints(center);
            foreach (var p in squares)
            {
                FightUnit target = FightFieldLogic.GetUnitByLocation(p);
                if (target != null)
                {
                    target.Hurt(CoreMethod.Fight_GetBombDamage(attacker, target));
                }
            }
            attacker.Action = FightUnitAction.Idle;
        }
        /// <summary>
        /// AI corps flee to column 19 and the others to column 0, keeping the unit's row.
        /// </summary>
        public static Point GetFleeLocation(this FightUnit unit)
        {
            return new Point(unit.Army.BattleArmy.Corps.IsAI ? 19 : 0, unit.Location.Y);
        }
        /// <summary>
        /// AI corps above General difficulty shoot for free. Otherwise a shot is allowed only when
        /// the corps has at least FIGHT_ARROW_GOLD gold, and the corps gold is decremented; a false
        /// result leaves gold unchanged.
        /// </summary>
        public static bool SpendArrowGold(this FightUnit unit)
        {
            if (GameDifficulty.HigherThanGeneral && unit.Army.BattleArmy.Corps.IsAI) return true;
            if (unit.Army.BattleArmy.Corps.Gold >= GameParams.FIGHT_ARROW_GOLD)
            {
                unit.Army.BattleArmy.Corps.Gold--;
                return true;
            }
            return false;
        }
    }
}
