/*
 * Holds a 4x4 float matrix and builds the transforms applied to Vector3 points: rotations about Y
 * and Z, translations, and their products. Each factory starts from the identity and overwrites
 * only the entries it needs, so the other axes pass through unchanged. Points are row vectors, so
 * chained transforms multiply left to right, and Vector3.Transform treats the fourth row as the
 * translation with an implied w of 1.
 */
using System;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 4x4单精度矩阵，行向量约定：点变换为 v * M，平移位于第4行(M41, M42, M43)。
    /// A * B applies A first, then B.
    /// </summary>
    public struct Matrix
    {
        /// <summary>
        /// Fields are stored row by row as MRowColumn. The fourth column stays 0,0,0,1 for every
        /// factory matrix and for their products, because no factory sets M14, M24 or M34.
        /// </summary>
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// new Matrix() zeroes all sixteen fields, so setting the diagonal is enough.
        /// </summary>
        private static Matrix CreateIdentity()
        {
            Matrix m = new Matrix();
            m.M11 = 1f;
            m.M22 = 1f;
            m.M33 = 1f;
            m.M44 = 1f;
            return m;
        }

        /// <summary>
        /// 绕Y轴旋转(弧度)：(1,0,0) turns towards (0,0,-1) for a positive angle.
        /// </summary>
        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = CreateIdentity();
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        /// <summary>
        /// 绕Z轴旋转(弧度)：(1,0,0) turns towards (0,1,0) for a positive angle.
        /// </summary>
        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = CreateIdentity();
            // At 90 degrees c = 0 and s = 1, so (0,1,0) takes row 2 and becomes (-1,0,0).
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        /// <summary>
        /// 平移矩阵
        /// </summary>
        public static Matrix CreateTranslation(float x, float y, float z)
        {
            Matrix m = CreateIdentity();
            // Point (1,2,3) through CreateTranslation(10,0,0) gives (11,2,3) in Vector3.Transform;
            // TransformNormal ignores these fields.
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        /// <summary>
        /// Entry ij is row i of a times column j of b. For example, CreateRotationZ(t) *
        /// CreateTranslation(5,0,0) has translation row (0,0,0,1) times b, which is (5,0,0), so a
        /// point is rotated first and then moved.
        /// </summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;

            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;

            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;

            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }
    }
}
