/*
 * Handles an ARC entity: codes 50 and 51 add start and end angles in degrees to the inherited
 * centre and radius. The arc becomes a line geometry whose points come from
 * DxfUtil.GenerateArcCoord, after both angles are converted to radians.
 */
using System.Windows;

using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// ARC图元：从起始角逆时针到终止角（角度单位：度），导入为折线
    /// </summary>
    public class DxfArc : DxfCircle
    {
        public double StartAngle;
        public double EndAngle;

        /// <summary>
        /// Codes other than 50 and 51 fall through to DxfCircle, which reads the centre, the radius
        /// and the layer.
        /// </summary>
        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 50: StartAngle = ToDouble(value); break;
                case 51: EndAngle = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            if (Radius <= 0)
                return null;
            var points = DxfUtil.GenerateArcCoord(Center, Radius, Math2.ToRadians(StartAngle), Math2.ToRadians(EndAngle));
            return Geometry.CreateFromPointArray(GeoType.GEO_LINE, points.ToArray());
        }
    }
}
