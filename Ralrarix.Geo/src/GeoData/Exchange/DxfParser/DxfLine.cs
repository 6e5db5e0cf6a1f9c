/*
 * Handles a LINE entity: codes 10/20 give the start point and 11/21 the end point. GetGeometry
 * always returns a two-point line geometry, even when both points coincide or a coordinate was
 * left at 0.
 */
using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// LINE图元：两点线段
    /// </summary>
    public class DxfLine : DxfEntity
    {
        public Point Start;
        public Point End;

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 10: Start.X = ToDouble(value); break;
                case 20: Start.Y = ToDouble(value); break;
                case 11: End.X = ToDouble(value); break;
                case 21: End.Y = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            return Geometry.CreateFromPointArray(GeoType.GEO_LINE, new Point[] { Start, End });
        }
    }
}
