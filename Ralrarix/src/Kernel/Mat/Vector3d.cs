/*
 * Mutable double-precision 3D vector value type that supplies the arithmetic Segment3d needs. It
 * offers addition and subtraction, scaling, dot and cross products, length and negation, and every
 * operation returns a new value.
 */
using System;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 双精度三维向量
    /// </summary>
    public struct Vector3d
    {
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// 三个分量取同一值
        /// </summary>
        public Vector3d(double v)
        {
            X = Y = Z = v;
        }

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d operator +(Vector3d v1, Vector3d v2)
        {
            return new Vector3d(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        public static Vector3d operator -(Vector3d v1, Vector3d v2)
        {
            return new Vector3d(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
        }

        /// <summary>
        /// Only vector * scalar is defined, so 2 * v does not compile.
        /// </summary>
        public static Vector3d operator *(Vector3d v, double s)
        {
            return new Vector3d(v.X * s, v.Y * s, v.Z * s);
        }

        //叉积
        public static Vector3d Cross(Vector3d v1, Vector3d v2)
        {
            // Example: Cross((1,0,0), (0,1,0)) = (0,0,1). The result is perpendicular to both
            // inputs and zero for parallel ones.
            return new Vector3d(
                v1.Y * v2.Z - v1.Z * v2.Y,
                v1.Z * v2.X - v1.X * v2.Z,
                v1.X * v2.Y - v1.Y * v2.X);
        }

        //点积
        public static double Dot(Vector3d v1, Vector3d v2)
        {
            return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
        }

        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// 反向向量
        /// </summary>
        public Vector3d Invert()
        {
            return new Vector3d(-X, -Y, -Z);
        }
    }
}
