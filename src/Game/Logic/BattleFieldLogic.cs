/*
 * Supplies grid geometry and movement queries for the battlefield: neighbour and range cells,
 * flood fills over connected terrain or adjacent friendly armies, enemy lookups, and conversion
 * between grid cells and UI positions. Most queries read the live battle through
 * BattleLogic.Current. FindPathForRange fills three static fields (occupied cells, moving army,
 * field) and then runs the recursive search _findingPathForRange, which reads them. Because that
 * state is shared by every call, one search must finish before the next begins.
 */
using Game.Core;
using Game.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Logic {
	public static class BattleFieldLogic {
		#region 移动范围相关
		/// <summary>
		/// Snapshot of blocking army cells for the current search. The FindPathOption decides what
		/// it holds, and it stays empty for IgnoreAllArmy.
		/// </summary>
		private static BattleArmyLocation[] _currentBattleLocations;
		private static BattleArmy _currentArmy;
		private static BattleField _battleField;

		/// <summary>
		/// NeverIgnoreArmy blocks every other army. IgnoreFriendArmy blocks only enemy cells.
		/// IgnoreAllArmy blocks nothing, and no enemy zone stops movement either.
		/// </summary>
		public enum FindPathOption {
			NeverIgnoreArmy,
			IgnoreFriendArmy,
			IgnoreAllArmy
		}

		/// <summary>
		/// Pixel size of one grid tile, shared by both coordinate conversions.
		/// </summary>
		public const int BATTLEFIELD_TITLE_LENGTH = 40;

		private class BattleArmyLocation {
			public Point Location;
			public BattleSide Side;
			public BattleArmyLocation(Point location, BattleSide side) {
				Location = location;
				Side = side;
			}
		}

		#endregion

		/// <summary>
		/// 获取战场上所有的坐标
		/// </summary>
		public static Point[] GetAllPoints() {
			// Row-major order, so the cell (x, y) sits at index x + y * WIDTH.
			var result = new Point[BattleField.HEIGHT * BattleField.WIDTH];
			for (int y = 0; y < BattleField.HEIGHT; y++) {
				for (int x = 0; x < BattleField.WIDTH; x++) {
					result[x + y * BattleField.WIDTH] = new Point(x, y);
				}
			}
			return result;
		}

		/// <summary>
		/// 获取进攻角色的出生点 left, mid, right
		/// </summary>
		public static Point[] GetAttackLocations(City defendCity, City attackCity) {
			// The signs of the offsets between the two cities pick a spawn corner. Zero offsets
			// match the first branch, so x = 0, y = 0 gives (29, 2).
			var x = attackCity.MapPosition.X - defendCity.MapPosition.X;
			var y = attackCity.MapPosition.Y - defendCity.MapPosition.Y;
			var center = new Point(2, 2);
			if (x >= 0 && y >= 0) {
				center = new Point(29, 2);
			} else if (x <= 0 && y >= 0) {
				center = new Point(2, 2);
			} else if (x >= 0 && y <= 0) {
				center = new Point(29, 17);
			} else if (x <= 0 && y <= 0) {
				center = new Point(2, 17);
			}
			return center.GetAroundPoints(2);
		}

		/// <summary>
		/// 获取防守角色的出生点up, left, mid, right, down
		/// </summary>
		public static Point[] GetDefendPoints(City defendCity) {
			BattleField battleField = GameData.GetBattleFieldById(defendCity.BattleFieldId);
			var result = new List<Point>(battleField.CastleLocation.GetAroundPoints(2));//记住这个顺序 up, left, mid, right, down
			//去掉中间
			result.Remove(battleField.CastleLocation);
			return result.ToArray();
		}

		/// <summary>
		/// 获取周围点
		/// </summary>
		public static Point[] GetAroundPoints(Point point) {
			// Neighbours come in the order left, right, up, down, with the border checks dropping
			// cells off the field. For example, (0, 0) yields only (1, 0) and (0, 1).
			var result = new List<Point>();
			if (point.X > 0) {
				result.Add(new Point(point.X - 1, point.Y));
			}
			if (point.X < 31) {
				result.Add(new Point(point.X + 1, point.Y));
			}
			if (point.Y > 0) {
				result.Add(new Point(point.X, point.Y - 1));
			}
			if (point.Y < 19) {
				result.Add(new Point(point.X, point.Y + 1));
			}
			return result.ToArray();
		}

		/// <summary>
		/// 获取朝着一个方向的两个点
		/// </summary>
		public static Point[] GetForwardPoints(Point current, Point target) {
			//如：current: 5，4 target 6，7 那么可选择的点为 6，4 5，5
			var points = GetAroundPoints(current);
			// The offsets are -1, 0 or 1. If the target equals current, both are 0 and the result
			// is empty. If the target is in the same row, only the one horizontal step toward it
			// is kept.
			int xOffset = Math.Sign(target.X - current.X);
			int yOffset = Math.Sign(target.Y - current.Y);
            return points.Where(p =>
                    (xOffset != 0 && current.X + xOffset == p.X) ||
                    (yOffset != 0 && current.Y + yOffset == p.Y))
                .ToArray();
		}

		/// <summary>
		/// 获取周围相连的地形
		/// </summary>
		public static Point[] GetConnectTerrainPoints(Point point) {
			var connectPoints = new List<Point>();
			// The start cell is seeded first so the recursion never re-adds it. Its terrain
			// becomes the terrain to match.
			connectPoints.Add(point);
			_getConnectTerrainPoints(point, connectPoints, BattleLogic.Current.BattleField.GetTerrainByPoint(point));
			return connectPoints.ToArray();
		}

		/// <summary>
		/// 获取周围相连的地形
		/// </summary>
		private static void _getConnectTerrainPoints(Point center, List<Point> connectPoints, TerrainType terrain) {
			var points = GetAroundPoints(center);
			foreach (var p in points) {
				// Skipping cells already collected ends the recursion. The depth can grow to the
				// size of the connected region.
				if (connectPoints.Contains(p) || BattleLogic.Current.BattleField.GetTerrainByPoint(p) != terrain) {
					continue;
				}
				connectPoints.Add(p);
				_getConnectTerrainPoints(p, connectPoints, terrain);
			}
		}

		/// <summary>
		/// 获取范围内的点
		/// </summary>
		public static Point[] GetRangePoints(Point point, int range) {
			var points = new List<Point>();
			for (int offsetX = -range; offsetX <= range; offsetX++) {
				for (int offsetY = -range; offsetY <= range; offsetY++) {
					if (offsetX == 0 && offsetY == 0) {
						continue;
					} //自身
					var x = point.X + offsetX; //在原本点周围取值
					var y = point.Y + offsetY;
					var newPoint = new Point(x, y);
					// Scans the square of side 2 * range + 1, then keeps cells that are on the
					// field and within Point.Distance of range. A range of 0 returns an empty
					// array.
					if (x >= 0 && x < BattleField.WIDTH && y >= 0 && y < BattleField.HEIGHT && Point.Distance(point, newPoint) <= range) {
						points.Add(newPoint);
					}
				}
			}
			return points.ToArray();
		}

		/// <summary>
		/// 获取旁边所有的敌人
		/// </summary>
		public static BattleArmy[] GetAroundEnemyAmies(BattleArmy army) {
			var aoundPoints = GetAroundPoints(army.Location);
			// Unlike the friend version, enemies whose CanAttack is false are left out.
			return BattleLogic.Current.AllActiveArmies.Where(
				b => b.Corps.Side != army.Corps.Side && 
				     aoundPoints.Contains(b.Location) && 
				     b.CanAttack
				).ToArray();
		}

		/// <summary>
		/// 获取旁边所有的自己人
		/// </summary>
		public static BattleArmy[] GetAroundFriendAmies(BattleArmy army) {
			var aoundPoints = GetAroundPoints(army.Location);
			return BattleLogic.Current.AllActiveArmies.Where(
				b => b.Corps.Side == army.Corps.Side && 
				     aoundPoints.Contains(b.Location)
			).ToArray();
		}

		/// <summary>
		/// 获取相连接的军队
		/// </summary>
		public static BattleArmy[] GetConnectFriendAmies(BattleArmy army, TerrainType[] filterTerrains, bool includeOrExclude) {
			//用filterTerrains来过滤地形，如果includeOrExclude为true，那么只连接地形在filterTerrains中的军队，否则只连接地形不在其中的军队
			var connectArmies = new List<BattleArmy>();
			// The army seeds the list so the recursion treats it as visited, and RemoveAt(0) drops
			// it again.
			connectArmies.Add(army);
			_getConnectionFriendAmies(army, connectArmies, filterTerrains, includeOrExclude);
			connectArmies.RemoveAt(0);//去掉自己
			return connectArmies.ToArray();
		}

		/// <summary>
		/// 获取相连接的军队
		/// </summary>
		private static void _getConnectionFriendAmies(BattleArmy centerArmy, List<BattleArmy> connectArmies, TerrainType[] filterTerrains, bool includeOrExclude) {
			var aroundArmies = GetAroundFriendAmies(centerArmy);
			foreach (var army in aroundArmies) {
				if (connectArmies.Count(a => a.Equals(army)) > 0) {
					continue;
				}
				var terrain = army.Terrain;
				bool contains = filterTerrains.Contains(terrain);
				// An army that fails the terrain filter is not added and is not expanded from, so
				// it breaks the chain through it.
				if (includeOrExclude != contains) {
					continue;
				}
				connectArmies.Add(army);
				_getConnectionFriendAmies(army, connectArmies, filterTerrains, includeOrExclude);
			}
		}

		/// <summary>
		/// 获取指定范围内的敌人
		/// </summary>
		/// <param name="army"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public static BattleArmy[] GetDistanceEnemyAmies(BattleArmy army, int range) {
			return
				BattleLogic.Current.AllActiveArmies.Where(
					b => b.Corps.Side != army.Corps.Side && Point.Distance(b.Location, army.Location) <= range).ToArray();
		}

		/// <summary>
		/// 获取最近的敌军
		/// </summary>
		public static BattleArmy GetNearestEnemyArmy(BattleArmy battleArmy) {
			// Ties in distance go to the enemy with the higher MilitaryScore. Returns null when
			// the opposing corps has no active armies.
			return battleArmy.Corps.OppenontCorps.ActiveArmies
				.OrderBy(a => Point.Distance(a.Location, battleArmy.Location))
				.ThenByDescending(a => a.General.Data.MilitaryScore)
				.FirstOrDefault();
		}

		/// <summary>
		/// 通过地点获取军队
		/// </summary>
		public static BattleArmy GetArmyByPoint(Point point) {
			return BattleLogic.Current.AllActiveArmies.Where(b => b.Location == point).FirstOrDefault();
		}

		/// <summary>
		/// 寻找射程范围
		/// </summary>
		public static PathSpot[] FindPathForRange(BattleArmy battleArmy, bool useArmyActionPoint = true, FindPathOption option = FindPathOption.NeverIgnoreArmy) {
			//先判定是否防止高级重来
			//如果他本身没有这个技能，就要判断他周围
			if (!SkillLogic.AdaptSkill(battleArmy.General.Data, (short) SkillRule.Skip_Zoc)) {
				// Without the skill, an enemy at distance 1 pins the army and no cells are
				// returned. Enemies standing on castle terrain or whose general IsWeak do not pin
				// it.
				if (GetDistanceEnemyAmies(battleArmy, 1)
					.Any(army => army.Terrain != TerrainType.Castle && !army.General.IsWeak())) {
					//发现附近有对方的军团，并且不是武力很弱的城堡，那么我们不能移动
					return new PathSpot[0];
				}
			}
			//开始寻找位置，我们一个个的寻找，如果发现一个方向不可去，那么要做一个记号
            // When the army's own points are not used, a fixed budget of 15 is applied.
            int totalActionPoint = useArmyActionPoint ? battleArmy.ActionPoint : 15;
			// A zero budget yields no reachable cells.
			if (totalActionPoint == 0) {
				return new PathSpot[0];
			}

			//2.0版本增加的方式，用Dictionary方式来减少循环，理论上来说，减少循环后为平方级的减少
			Dictionary<Point, PathSpot> pathSpotList = new Dictionary<Point, PathSpot>();

			//用于快速侦测地点
			_currentBattleLocations = new BattleArmyLocation[0];
			_currentArmy = battleArmy;
			_battleField = BattleLogic.Current.BattleField;
			if (option == FindPathOption.NeverIgnoreArmy) {
				// The army's own cell is left out so the search can start there. With
				// IgnoreFriendArmy, only opposing sides are kept, which also leaves out the army
				// itself.
				_currentBattleLocations = BattleLogic.Current.AllActiveArmies
					.Where(b => b.Location != battleArmy.Location)
					.Select(b => new BattleArmyLocation(b.Location, b.Corps.Side))
					.ToArray();
			} else if (option == FindPathOption.IgnoreFriendArmy) {
				_currentBattleLocations = BattleLogic.Current.AllActiveArmies
					.Where(a => !(a.Corps.Side == battleArmy.Corps.Side))
					.Select(b => new BattleArmyLocation(b.Location, b.Corps.Side))
					.ToArray();
			}
			// The root call has no parent, so the start cell costs 0.
			_findingPathForRange(totalActionPoint, battleArmy.Location, null, pathSpotList);

			// Each returned spot still links back through ParentPathSpot to the removed start
			// spot, which lets a route be rebuilt.
			pathSpotList.Remove(battleArmy.Location);//把自己所处的地方移除
			return pathSpotList.Values.ToArray();
		}

		/// <summary>
		/// 获取在指定的地形上走的动作力
		/// </summary>
		private static int GetMoveActionPoint(BattleArmy army, TerrainType terrain) {
			int result = CoreMethod.Battle_MoveActionPoint(army.General.Data.ArmyType, army.General.Army, terrain);
			SkillLogic.ApplyBattleMoveActionPoint(army, terrain, ref result);
			return result;
		}

		/// <summary>
		/// 深度优先寻找，为了计算方便，这里用了个递归方式
		/// 没必要用广度优先，因为不涉及到节点查找
		/// </summary>
		/// <param name="totalActionPoint">总的动作力</param>
		/// <param name="currentPoint">当前地点</param>
		/// <param name="parentPathSpot">上一个路径点</param>
		private static void _findingPathForRange(int totalActionPoint, Point currentPoint, PathSpot parentPathSpot, Dictionary<Point, PathSpot> pathSpotList) {
			//先方向来得到在相对应的地形要消耗的力
            TerrainType currentPointTerrain = _battleField.GetTerrainByPoint(currentPoint);
            // The cost of a cell is the parent's cost plus the terrain cost of entering it. For
            // example, with a cost of 3 per step and a budget of 7, the path costs 3, then 6, then
            // 9, and the third step is rejected.
            int nowCost = parentPathSpot != null ? parentPathSpot.Cost + GetMoveActionPoint(_currentArmy, currentPointTerrain) : 0;
            //算出来该点的移动力
			if (nowCost > totalActionPoint) {
				return;
			}
			// A cheaper arrival replaces the stored spot and explores again. An equal or dearer
			// arrival stops here.
			if (pathSpotList.ContainsKey(currentPoint)) {
				if (nowCost < pathSpotList[currentPoint].Cost) {
					pathSpotList.Remove(currentPoint);
				} else {
					return;
				}
			}
			// Occupied cells are never entered or recorded.
			if (_currentBattleLocations.Any(g => g.Location == currentPoint)) {
				return;
			}
			var currentPathSpot = new PathSpot() {Cost = nowCost, ParentPathSpot = parentPathSpot, SpotPoint = currentPoint};
			pathSpotList.Add(currentPoint, currentPathSpot);
			//如果发现是对方的军队：
			//1、并且不是传入的这个军队
			//2、并且和该军队之间的距离为1
			//3、对方的军队不是军队的所属者
			//那么我们便不能在往下面走了，结束对这个路径图的判定
			if (currentPoint != _currentArmy.Location && _currentBattleLocations.Any(g =>
				Point.Distance(g.Location, currentPoint) == 1 && //距离为1
				!(g.Side == _currentArmy.Corps.Side) //非相同势力的
				)) {
				// The army may enter a cell next to an enemy but cannot continue past it. The
				// start cell is exempt, since the pinning check earlier already handled it.
				return;
			}
			var points = GetAroundPoints(currentPoint);
			foreach (var p in points) {
				//如果父路径不是没有，而且这个路径等于父路径，则跳过，不允许回溯
				if (parentPathSpot != null && p.Equals(parentPathSpot.SpotPoint)) {
					continue;
				}
				// A neighbour already reached at no more than this cell's cost cannot be improved
				// through this cell while move costs are non-negative.
				if (pathSpotList.ContainsKey(p) && pathSpotList[p].Cost <= nowCost) {
					continue;
				}
				_findingPathForRange(totalActionPoint, p, currentPathSpot, pathSpotList);
			}
		}

		/// <summary>
		/// 获得战场上的位置
		/// </summary>
		public static Vector2 GetBattleFieldPosition(Point fieldPoint) {
			// For example, (0, 0) maps to (-620, 380) and (31, 19) maps to (620, -380). These are
			// tile centres, with the origin at the middle of the view and y pointing up.
			return new Vector2(
				fieldPoint.X * BATTLEFIELD_TITLE_LENGTH + 20 - 640,
				400 - (fieldPoint.Y * BATTLEFIELD_TITLE_LENGTH) - 20
			);
			//边框的0，0坐标是640,400，在UGUI中，右下是正X，正Y，但这个地方UGUI视图的坐标的正数，最中间应该是0,0
			//故此处需应用此公式
		}

		public static Point GetBattleFieldLocation(Vector2 fieldPoint) {
			// Adds 640 and divides by the tile size but does not remove the +20 centring. The tile
			// centre x = -620 therefore reaches GameMath.Int as 0.5.
			return new Point(
				GameMath.Int((fieldPoint.x + 640f) / BATTLEFIELD_TITLE_LENGTH),
				GameMath.Int((400f - fieldPoint.y) / BATTLEFIELD_TITLE_LENGTH)
				);
		}

	}
}
