/*
 * Handles a CIRCLE entity: codes 10, 20 and 40 fill the centre and radius, and GetGeometry returns
 * an ellipse geometry bounded by the circle's square. A radius of zero or less gives null, and
 * DxfArc reuses this reading.
 */
using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// CIRCLE图元，导入为椭圆
    /// </summary>
    public class DxfCircle : DxfEntity
    {
        public Point Center;
        public double Radius;

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 10: Center.X = ToDouble(value); break;
                case 20: Center.Y = ToDouble(value); break;
                case 40: Radius = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            if (Radius <= 0)
                return null;
            // Bounding square: centre (5, 5) with radius 2 gives a rect at (3, 3), 4 wide and 4
            // high.
            return Geometry.CreateFromRect(GeoType.GEO_ELLIPSE, new Rect(Center.X - Radius, Center.Y - Radius, Radius * 2, Radius * 2));
        }
    }
}
