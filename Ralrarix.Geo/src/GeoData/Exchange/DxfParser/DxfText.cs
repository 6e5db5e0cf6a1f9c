/*
 * Handles TEXT and MTEXT entities: codes 10/20 set the insertion point, and every code 1 or 3
 * value is appended to Text in reading order. An MTEXT split over several 3 groups and a final 1
 * is thus joined into one string. GetGeometry returns a one-point text geometry carrying that
 * string.
 */
using System.Windows;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// TEXT/MTEXT图元：插入点和文字，导入为文字对象
    /// </summary>
    public class DxfText : DxfEntity
    {
        public Point Position;
        public string Text = "";

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 10: Position.X = ToDouble(value); break;
                case 20: Position.Y = ToDouble(value); break;
                case 1: Text += value; break;
                case 3: Text += value; break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            Geometry geometry = Geometry.CreateFromPointArray(GeoType.GEO_TEXT, new Point[] { Position });
            geometry.Text = Text;
            return geometry;
        }
    }
}
