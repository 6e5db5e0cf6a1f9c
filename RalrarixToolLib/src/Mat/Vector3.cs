using System;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 三维单精度向量(点)。
    /// Mutable struct with public fields, so callers copy it out, change X/Y/Z and store it back.
    /// Row-vector convention: Transform computes v * M.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// (0,0,0)
        /// </summary>
        public static Vector3 Zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        /// <summary>
        /// Y轴向上 (0,1,0)
        /// </summary>
        public static Vector3 Up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public static Vector3 operator +(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        public static Vector3 operator -(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
        }

        public static Vector3 operator *(Vector3 v, float scale)
        {
            return new Vector3(v.X * scale, v.Y * scale, v.Z * scale);
        }

        /// <summary>
        /// 向量长度
        /// </summary>
        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// 单位化(原地修改)；零向量保持不变
        /// </summary>
        public void Normalize()
        {
            float len = Length();
            if (len == 0f)
                return;
            float inv = 1f / len;
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        /// <summary>
        /// Returns a unit copy; the argument is left unchanged.
        /// </summary>
        public static Vector3 Normalize(Vector3 v)
        {
            v.Normalize();
            return v;
        }

        //叉积
        public static Vector3 Cross(Vector3 v1, Vector3 v2)
        {
            return new Vector3(
                v1.Y * v2.Z - v1.Z * v2.Y,
                v1.Z * v2.X - v1.X * v2.Z,
                v1.X * v2.Y - v1.Y * v2.X);
        }

        public static float DistanceSquared(Vector3 v1, Vector3 v2)
        {
            float dx = v1.X - v2.X;
            float dy = v1.Y - v2.Y;
            float dz = v1.Z - v2.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static float Distance(Vector3 v1, Vector3 v2)
        {
            return (float)Math.Sqrt(DistanceSquared(v1, v2));
        }

        /// <summary>
        /// 线性插值: amount 0 gives v1, 1 gives v2, 0.5 the midpoint.
        /// </summary>
        public static Vector3 Lerp(Vector3 v1, Vector3 v2, float amount)
        {
            return new Vector3(
                v1.X + (v2.X - v1.X) * amount,
                v1.Y + (v2.Y - v1.Y) * amount,
                v1.Z + (v2.Z - v1.Z) * amount);
        }

        /// <summary>
        /// 点变换 v * M, translation (M41..M43) included.
        /// </summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        /// <summary>
        /// 方向变换: the upper 3x3 only, translation ignored; the result is not renormalised.
        /// </summary>
        public static Vector3 TransformNormal(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }
    }
}
