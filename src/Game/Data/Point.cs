/*
 * An immutable grid coordinate with value equality, unit direction vectors and vector arithmetic.
 * Distance measures steps and Range measures reach. Every operator returns a new point.
 */
using System;
using System.Collections.Generic;

namespace Game.Data
{
    /// <summary>
    /// 坐标点：战场与野战地图上的格子
    /// </summary>
    [Serializable]
    public class Point
    {
        public static readonly Point Zero = new Point(0, 0);
        public static readonly Point Up = new Point(0, -1);
        public static readonly Point Down = new Point(0, 1);
        public static readonly Point Left = new Point(-1, 0);
        public static readonly Point Right = new Point(1, 0);

        private readonly int x;
        private readonly int y;

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X { get { return x; } }

        public int Y { get { return y; } }

        /// <summary>
        /// 距离
        /// </summary>
        public static int Distance(Point a, Point b)
        {
            // Manhattan distance, counting each step on its own: (1,2) to (4,0) gives 3 + 2 = 5.
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
        }

        /// <summary>
        /// 范围
        /// </summary>
        public static int Range(Point a, Point b)
        {
            // Chebyshev distance, where a diagonal step counts as one: (1,2) to (4,0) gives max(3,
            // 2) = 3.
            return Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        }

        /// <summary>
        /// 中点
        /// </summary>
        public static Point Center(Point a, Point b)
        {
            // Integer division truncates toward zero, so (0,0) and (3,-3) give (1,-1).
            return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        /// <summary>
        /// 周围的点
        /// </summary>
        public Point[] GetAroundPoints(int range)
        {
            var result = new List<Point>();
            // Row dy spans range - |dy| columns on either side, which gives the diamond of points
            // within Manhattan distance range of this point, itself included. Range 1 gives 5
            // points, and a negative range gives none.
            for (int dy = -range; dy <= range; dy++)
            {
                int width = range - Math.Abs(dy);
                for (int dx = -width; dx <= width; dx++)
                {
                    result.Add(new Point(X + dx, Y + dy));
                }
            }
            return result.ToArray();
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        public static Point operator *(Point a, int n)
        {
            return new Point(a.X * n, a.Y * n);
        }

        public static bool operator ==(Point a, Point b)
        {
            // The reference check comes first, so null == null is true, and a null left side with
            // a non-null right side is false.
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Point;
            // The as cast gives null for any object that is not a Point, so such an object
            // compares unequal.
            return !ReferenceEquals(other, null) && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so this is (X * 397) ^ Y.
            return X * 397 ^ Y;
        }
    }
}
