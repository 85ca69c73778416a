/*
 * Answers grid questions for the battle field held by FightLogic.Current: whether a tile is in
 * bounds or passable, who stands on a tile, which units are near a point or in a straight line of
 * attack, and which tile a unit should step to next. The passability check reads the field's
 * blocked lists with X mirrored when the player is not the attacker, while the bounds and
 * occupancy checks use the point as given. FindTowardLocation builds an ordered list of
 * single-step candidates and keeps the first valid one. FindBestTarget scores the nearest enemy in
 * each of four directions. Two methods convert between grid points and Vector2 positions.
 */
using Game.Core;
using Game.Data;
using System.Linq;
using System;
using UnityEngine;

namespace Game.Logic
{
    static class FightFieldLogic
    {
        /// <summary>
        /// Side of one tile in the Vector2 space used by GetFightFieldPosition and
        /// GetFightFieldLocation.
        /// </summary>
        public const int FIGHTFIELD_TITLE_LENGTH = 40;
        /// <summary>
        /// An X difference wins over a Y difference, so a diagonal target gives Left or Right; a
        /// larger Y means Down, and the same point gives Middle.
        /// </summary>
        public static FightUnitDirection GetDirection(Point current, Point target)
        {
            if (target.X > current.X) return FightUnitDirection.Right;
            if (target.X < current.X) return FightUnitDirection.Left;
            if (target.Y > current.Y) return FightUnitDirection.Down;
            if (target.Y < current.Y) return FightUnitDirection.Up;
            return FightUnitDirection.Middle;
        }
        static bool IsInsideFightFieldLocation(Point fieldPoint)
        {
            return fieldPoint.X >= 0 && fieldPoint.X < GameParams.FIGHT_FIELD_WIDTH &&
                fieldPoint.Y >= 0 && fieldPoint.Y < GameParams.FIGHT_FIELD_HEIGHT;
        }
        /// <summary>
        /// True when the point is on the field, is not in NoPassLocations, is not in
        /// FitPassLocations unless the army's general adapts to the terrain, and no active unit
        /// stands on it. The two lists are checked with X mirrored as 19 - X when the player side
        /// is not the attacker, so X = 3 is looked up as 16; the bounds and occupancy checks use
        /// the unmirrored point.
        /// </summary>
        static bool IsValidFightFieldLocation(FightUnit unit, Point fieldPoint)
        {
            Point pos = FightLogic.Current.PlayerSide == FightSide.Attacker ? fieldPoint : new Point(19-fieldPoint.X, fieldPoint.Y);
            bool fit = unit.Army.General.Data.AdaptFight(FightLogic.Current.Terrain); 
            return IsInsideFightFieldLocation(fieldPoint) &&
                !FightLogic.Current.Field.NoPassLocations.Contains(pos) &&
                (fit || !FightLogic.Current.Field.FitPassLocations.Contains(pos)) &&
                GetUnitByLocation(fieldPoint) == null;
        }
        /// <summary>
        /// Returns the 3x3 block around center, center included, clipped to the field; a center at
        /// (0,0) yields only four points.
        /// </summary>
        public static Point[] GetSquarePoints(Point center)
        {
            var points = new System.Collections.Generic.List<Point>();
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    points.Add(new Point(center.X + dx, center.Y + dy));
                }
            }
            return points.Where(IsInsideFightFieldLocation).ToArray();
        }
        /// <summary>
        /// First active unit standing on the point, or null when no unit is there.
        /// </summary>
        public static FightUnit GetUnitByLocation(Point fieldPoint)
        {
            return FightLogic.Current.GetAllActiveUnits().Where(u => u.Location.Equals(fieldPoint)).FirstOrDefault();
        }
        public static FightUnit[] GetEnemyByRange(FightUnit unit, int distance)
        {
            return GetUnitsByDistance(unit.Location, distance).Where(u => u.Army.Side != unit.Army.Side).ToArray();
        }
        /// <summary>
        /// Active units of both sides within distance of the point; the Distance &gt; 0 test leaves
        /// out any unit standing on the point itself.
        /// </summary>
        public static FightUnit[] GetUnitsByDistance(Point location, int distance)
        {
            return FightLogic.Current.GetAllActiveUnits().Where(u => Point.Distance(u.Location, location) <= distance && Point.Distance(u.Location, location)>0).ToArray();
        }
        /// <summary>
        /// Returns the tile for one step toward target, or null when the unit already stands on it
        /// or no candidate is valid. Candidates go into result in order of preference, and the
        /// first that differs from current and passes IsValidFightFieldLocation wins;
        /// perferDirection sets the sidestep swap to Left, otherwise Right.
        /// </summary>
        public static Point FindTowardLocation(FightUnit unit, Point target, FightUnitDirection perferDirection)
        {
            var result = new System.Collections.Generic.List<Point>();
            var current = unit.Location;
            // stepX and stepY are one-tile moves toward the target on each axis, or Zero when
            // already aligned; a Zero step gives current itself, which the final filter drops.
            var stepX = current.X < target.X ? Point.Right : Point.Left;
            if (current.X == target.X) stepX = Point.Zero;
            var stepY = current.Y < target.Y ? Point.Down : Point.Up;
            if (current.Y == target.Y) stepY = Point.Zero;
            var swap = perferDirection == FightUnitDirection.Left ? Point.Left : Point.Right;
            if (current == target) return null;
            // At Range 1, the target tile itself is tried if Distance is also 1, otherwise the
            // vertical step and then the horizontal step. After that the tile beside the target on
            // the swap side is added, directly if it is adjacent, else as a sidestep from current.
            if (Point.Range(current, target) == 1)
            {
                if (Point.Distance(current, target) == 1)
                {
                    result.Add(target);
                }
                else
                {
                    result.Add(current + stepY);
                    result.Add(current + stepX);
                }
                var swapEnemy = target + swap;
                if (IsValidFightFieldLocation(unit, swapEnemy))
                {
                    if (Point.Distance(current, swapEnemy) == 1)
                    {
                        result.Add(swapEnemy);
                    }
                    else
                    {
                        result.Add(current + swap);
                    }
                }
            }
            else
            {
                if (current.X != target.X)
                {
                    // A non-archer moving along X tries the vertical step first only when stepX
                    // runs against swap, then the horizontal step, then a sidestep up or down.
                    if (unit.Type != FightUnitType.Archer)
                    {
                        if (stepX != swap) result.Add(current + stepY);
                        result.Add(current + stepX);
                        // upFree and downFree test the tiles diagonally ahead to decide which
                        // vertical sidestep comes first; when both are free, the side toward the
                        // target's row wins, with a coin flip when the rows match.
                        var upFree = IsValidFightFieldLocation(unit, current + Point.Up + stepX);
                        var downFree = IsValidFightFieldLocation(unit, current + Point.Down + stepX);
                        if (upFree && downFree)
                        {
                            bool upFirst = current.Y == target.Y ? GameMath.Percentage(0.5f) : current.Y > target.Y;
                            result.Add(current + (upFirst ? Point.Up : Point.Down));
                            result.Add(current + (upFirst ? Point.Down : Point.Up));
                        }
                        else if (upFree || downFree)
                        {
                            result.Add(current + (upFree ? Point.Up : Point.Down));
                            result.Add(current + (upFree ? Point.Down : Point.Up));
                        }
                        else
                        {
                            // When neither diagonal is free, the only fallback kept is the
                            // vertical step toward the target's row, and only if that row differs.
                            if (current.Y != target.Y) result.Add(current + stepY);
                        }
                    }
                    else
                    {
                        // An archer within one row of the target steps along X first, then
                        // vertically (up or down at random when the rows match); farther away it
                        // closes the row gap first, so from (2,5) toward (8,1) it tries the Up
                        // step before the Right step.
                        if (GameMath.Abs(current.Y - target.Y) <= 1)
                        {
                            result.Add(current + stepX);
                            if (current.Y == target.Y)
                            {
                                result.Add(current + (GameMath.Percentage(0.5f) ? Point.Up : Point.Down));
                            }
                            else
                            {
                                result.Add(current + stepY);
                            }
                        }
                        else
                        {
                            result.Add(current + stepY);
                            result.Add(current + stepX);
                        }
                    }
                }
                else
                {
                    // In the same column: the vertical step toward the target, then a sidestep in
                    // the swap direction, then the opposite sidestep.
                    result.Add(current + stepY);
                    result.Add(current + swap);
                    result.Add(current - swap);
                }
            }
            return result.Where(p => p != current && IsValidFightFieldLocation(unit, p)).FirstOrDefault();
        }
        /// <summary>
        /// Finds the nearest living, non-fleeing unit in each of the four straight lines from
        /// current within AttackRange + addRange, searching the enemy army or, with attackSelf, the
        /// unit's own army; excludeGenetal drops generals. Among up to four candidates, a general's
        /// extra 999 ranks it ahead of the others unless base damages differ by more than that.
        /// Returns null when no candidate is found.
        /// </summary>
        public static FightUnit FindBestTarget(FightUnit current,bool excludeGenetal=false,int addRange=0,bool attackSelf=false)
        {
            FightArmy enemyArmy = attackSelf? FightLogic.Current.GetArmyBySide(current.Army.Side):FightLogic.Current.GetArmyBySide(FightLogic.GetOpponentSide(current.Army.Side));
            var items = enemyArmy.Units.Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee);
            if (excludeGenetal)
                items = items.Where(u => u.Type != FightUnitType.General);
            int attackRange = current.AttackRange + addRange;
            var candidates = new System.Collections.Generic.List<FightUnit>();
            // Only the nearest unit in each line counts: with current at (5,5) and a range of 2,
            // enemies at (5,3) and (5,4) give (5,4) for the upward line.
            FightUnit enemy = items.Where(u => u.Location.X == current.Location.X && u.Location.Y < current.Location.Y && current.Location.Y - u.Location.Y <=attackRange).OrderByDescending(u => u.Location.Y).FirstOrDefault();
            if (enemy != null) candidates.Add(enemy);
            enemy = items.Where(u => u.Location.X == current.Location.X && u.Location.Y > current.Location.Y && u.Location.Y - current.Location.Y <=attackRange).OrderBy(u => u.Location.Y).FirstOrDefault();
            if (enemy != null) candidates.Add(enemy);
            enemy = items.Where(u => u.Location.Y == current.Location.Y && u.Location.X < current.Location.X && current.Location.X - u.Location.X <= attackRange).OrderByDescending(u => u.Location.X).FirstOrDefault();
            if (enemy != null) candidates.Add(enemy);
            enemy = items.Where(u => u.Location.Y == current.Location.Y && u.Location.X > current.Location.X && u.Location.X - current.Location.X <=attackRange).OrderBy(u => u.Location.X).FirstOrDefault();
            if (enemy != null) candidates.Add(enemy);
            return candidates.OrderByDescending(u => (u.Type == FightUnitType.General?999:0)+CoreMethod.Fight_GetBaseDamage(u, current)).FirstOrDefault();
        }
        /// <summary>
        /// Opposing living, non-fleeing units in current's row or column whose own AttackRange
        /// reaches current by Point.Range, so the range used is the enemy's, unlike in
        /// FindBestTarget.
        /// </summary>
        public static FightUnit[] FindAttackingEnemies(FightUnit current)
        {
            FightArmy enemyArmy = current.Army.Side == FightSide.Attacker ? FightLogic.Current.Defender : FightLogic.Current.Attacker;
            return enemyArmy.Units.Where(u => u.Status != FightUnitStatus.Dead && u.Status != FightUnitStatus.Flee && (u.Location.X == current.Location.X || u.Location.Y == current.Location.Y) && Point.Range(u.Location, current.Location) <= u.AttackRange).ToArray();
        }
        /// <summary>
        /// Gives the tile centre: (0,0) maps to (-380, 160) and (19,0) to (380, 160); Y grows
        /// downward on the grid and upward in the Vector2.
        /// </summary>
        public static Vector2 GetFightFieldPosition(this Point fieldPoint)
        {
            return new Vector2(fieldPoint.X * FIGHTFIELD_TITLE_LENGTH + 20 - 400, 180 - fieldPoint.Y * FIGHTFIELD_TITLE_LENGTH - 20);
        }
        /// <summary>
        /// Inverse of GetFightFieldPosition: the centre (-380, 160) gives 0.5 on each axis before
        /// GameMath.Int is applied.
        /// </summary>
        public static Point GetFightFieldLocation(Vector2 fieldPoint)
        {
            return new Point(GameMath.Int((fieldPoint.x + 400) / FIGHTFIELD_TITLE_LENGTH), GameMath.Int((180 - fieldPoint.y) / FIGHTFIELD_TITLE_LENGTH));
        }
    }
}
