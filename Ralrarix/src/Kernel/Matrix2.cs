using System;
using System.Windows;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 二维仿射矩阵
    ///   x' = M11 * x + M21 * y + M31
    ///   y' = M12 * x + M22 * y + M32
    /// </summary>
    public struct Matrix2
    {
        public double M11;
        public double M12;
        public double M21;
        public double M22;
        public double M31;
        public double M32;

        /// <summary>
        /// 单位矩阵
        /// </summary>
        public static Matrix2 Identity
        {
            get { return Create(1, 0, 0, 0, 1, 0); }
        }

        /// <summary>
        /// 创建矩阵，参数顺序: m11, m12, m31, m21, m22, m32
        /// </summary>
        public static Matrix2 Create(double m11, double m12, double m31, double m21, double m22, double m32)
        {
            return new Matrix2
            {
                M11 = m11,
                M12 = m12,
                M21 = m21,
                M22 = m22,
                M31 = m31,
                M32 = m32
            };
        }

        /// <summary>
        /// 绕原点逆时针旋转(弧度)
        /// </summary>
        public static Matrix2 CreateRotation(double radians)
        {
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            return Create(cos, sin, 0, -sin, cos, 0);
        }

        public Point Transform(Point point)
        {
            return new Point(M11 * point.X + M21 * point.Y + M31,
                             M12 * point.X + M22 * point.Y + M32);
        }

        /// <summary>
        /// 变换点数组，返回新数组；null 返回 null
        /// </summary>
        public Point[] TransformPoints(Point[] points)
        {
            if (points == null)
                return null;
            var ret = new Point[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                ret[i] = Transform(points[i]);
            }
            return ret;
        }
    }
}
