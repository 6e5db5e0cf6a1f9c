/*
 * Handles an ELLIPSE entity: codes 10/20 give the centre, 11/21 the major-axis endpoint relative
 * to the centre, and 40 the minor-to-major ratio. GetGeometry gets the semi-axes from the axis
 * length and ratio and generates an axis-aligned outline around the origin. Each point is then
 * rotated by the major axis's angle and shifted to the centre, and the result is returned as a
 * polygon.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// ELLIPSE图元：中心、长轴端点（相对中心）、短长轴比，导入为面
    /// </summary>
    public class DxfEllipse : DxfEntity
    {
        public Point Center;
        public Vector MajorAxis;
        /// <summary>
        /// Defaults to 1, so a file without code 40 yields a circle with radius equal to the
        /// major-axis length.
        /// </summary>
        public double Ratio = 1;

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 10: Center.X = ToDouble(value); break;
                case 20: Center.Y = ToDouble(value); break;
                case 11: MajorAxis.X = ToDouble(value); break;
                case 21: MajorAxis.Y = ToDouble(value); break;
                case 40: Ratio = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            // a is the semi-major and b the semi-minor length; for example, major axis (3, 4) with
            // ratio 0.5 gives a = 5 and b = 2.5. A zero axis or a non-positive ratio gives null.
            double a = MajorAxis.Length;
            double b = a * Ratio;
            if (a <= 0 || b <= 0)
                return null;

            // 先在长轴为X轴的局部坐标中生成，再旋转、平移
            List<Point> local = DxfUtil.GenerateEllipseCoord(-a, b, a, -b);
            // Rotation angle of the major axis; for (0, 2) it is π/2, which maps a local point (x,
            // y) to (-y, x) before the centre is added.
            double angle = Math.Atan2(MajorAxis.Y, MajorAxis.X);
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            Point[] points = new Point[local.Count];
            for (int i = 0; i < local.Count; i++)
            {
                points[i] = new Point(Center.X + local[i].X * cos - local[i].Y * sin, Center.Y + local[i].X * sin + local[i].Y * cos);
            }
            return Geometry.CreateFromPointArray(GeoType.GEO_POLYGON, points);
        }
    }
}
