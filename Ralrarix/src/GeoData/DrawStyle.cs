/*
 * Plain data holder for how a geometry is drawn: pen, fill and text settings using WPF colours.
 * All fields are public, and only FontName has an initial value.
 */
using System.Windows.Media;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// 几何图形的绘图样式（线、填充、文字）
    /// </summary>
    public class DrawStyle
    {
        //线
        public Color PenColor;
        public float PenWidth;
        public int PenStyle;

        //填充
        public Color BrushColor;
        public int BrushStyle;

        //文字
        public string FontName = "";
        public Color TextColor;
        public float TextHeight;
        public float TextAngle;

        public DrawStyle()
        {
        }
    }
}
