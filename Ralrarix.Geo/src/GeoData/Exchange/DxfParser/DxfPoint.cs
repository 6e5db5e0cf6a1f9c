/*
 * Reads a DXF POINT entity: group codes 10 and 20 fill X and Y, any other code goes to the base
 * entity reader, and GetGeometry turns the pair into a point geometry.
 */
using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// POINT图元
    /// </summary>
    public class DxfPoint : DxfEntity
    {
        public double X;
        public double Y;

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 10: X = ToDouble(value); break;
                case 20: Y = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            return Geometry.CreateFromPoint(new Point(X, Y));
        }
    }
}
