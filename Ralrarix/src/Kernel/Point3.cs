/*
 * A mutable 3D double vector with cross and dot products, distance helpers and conversions to and
 * from 2D points. Plane (x, y) maps to (x, 0, y), so FromPoint followed by ToPoint returns the
 * original point, while ToPoint drops the elevation Y. Equality compares the three components
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 三维双精度点(向量)
    /// 二维与三维的约定: 平面点(x, y) 对应 Point3(x, 0, y)，Y 为高程，Z 为地图 y
    /// </summary>
    public struct Point3
    {
        public double X;
        public double Y;
        public double Z;

        public Point3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// 单位化(原地修改)；零向量保持不变
        /// </summary>
        public void Normalize()
        {
            // Example: (3, 0, 4) has length 5 and becomes (0.6, 0, 0.8).
            double len = Math.Sqrt(X * X + Y * Y + Z * Z);
            if (len == 0)
                return;
            X /= len;
            Y /= len;
            Z /= len;
        }

        public static Point3 operator -(Point3 pt1, Point3 pt2)
        {
            return new Point3(pt1.X - pt2.X, pt1.Y - pt2.Y, pt1.Z - pt2.Z);
        }

        //叉积
        public static Point3 Cross(Point3 v1, Point3 v2)
        {
            // Right-hand rule in component form: (1, 0, 0) crossed with (0, 1, 0) gives (0, 0, 1).
            return new Point3(
                v1.Y * v2.Z - v1.Z * v2.Y,
                v1.Z * v2.X - v1.X * v2.Z,
                v1.X * v2.Y - v1.Y * v2.X);
        }

        //点积
        public static double Dot(Point3 v1, Point3 v2)
        {
            return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
        }

        public static double Distance(Point3 pt1, Point3 pt2)
        {
            // Example: from (0, 0, 0) to (1, 2, 2) the squared distance is 9 and the distance is
            // 3.
            return Math.Sqrt(DistanceSquared(pt1, pt2));
        }

        /// <summary>
        /// Skips the square root, which suits comparisons where only the ordering of distances
        /// matters.
        /// </summary>
        public static double DistanceSquared(Point3 pt1, Point3 pt2)
        {
            double dx = pt1.X - pt2.X;
            double dy = pt1.Y - pt2.Y;
            double dz = pt1.Z - pt2.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static double DistanceDouble(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            return Math.Sqrt(
                (x1 - x2) * (x1 - x2) +
                (y1 - y2) * (y1 - y2) +
                (z1 - z2) * (z1 - z2));
        }

        public static double DistanceFloat(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            // The float arguments widen to double before subtracting, so the differences are
            // computed in double precision.
            return DistanceDouble(x1, y1, z1, x2, y2, z2);
        }

        /// <summary>
        /// 平面点转三维点: (x, y) -> (x, 0, y)
        /// </summary>
        public static Point3 FromPoint(Point point)
        {
            return new Point3(point.X, 0, point.Y);
        }

        public static List<Point3> FromPointArray(Point[] points)
        {
            var result = new List<Point3>();
            // A null array gives an empty list, not null, and ToPointArray does the same.
            if (points == null)
                return result;
            foreach (var pt in points)
            {
                result.Add(FromPoint(pt));
            }
            return result;
        }

        /// <summary>
        /// 三维点转平面点: (x, y, z) -> (x, z)
        /// </summary>
        public Point ToPoint()
        {
            return new Point(X, Z);
        }

        public static List<Point> ToPointArray(Point3[] points)
        {
            var result = new List<Point>();
            if (points == null)
                return result;
            foreach (var pt in points)
            {
                result.Add(pt.ToPoint());
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Point3))
                return false;
            var pt = (Point3)obj;
            // Exact comparison with no tolerance, so values that differ only by rounding are
            // unequal, and a NaN component makes a point unequal to itself.
            return X == pt.X && Y == pt.Y && Z == pt.Z;
        }

        public override int GetHashCode()
        {
            // Shifts the Y and Z hashes in opposite directions so that swapped components usually
            // hash differently, and it uses the same three fields that Equals compares.
            return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
        }
    }
}
