/*
 * Converts WPF Color values to and from float components and packed integers, blends two colors
 * linearly, and serves a fixed 32-entry palette running from blue through cyan, green and yellow
 * to red. The two integer packers hand off to WpfSystemHelper, while IntToColor unpacks the
 * A8.R8.G8.B8 order itself. The palette array is built on the first GetSystemColor call and reused
 * after that.
 */
using System.Windows.Media;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 颜色工具辅助类
    /// </summary>
    public class ColorHelper
    {
        /// <summary>
        /// 颜色系数，由于颜色是256分，值为1/255
        /// </summary>
        public const float COLOR_REVERSE = 0.0039215686774253845f;
        /// <summary>
        /// 系统颜色的数量，共32种，颜色序0-31
        /// </summary>
        public const int SYSTEM_COLOR_COUNT = 32;

        #region 成员变量
        /// <summary>
        /// 系统色
        /// </summary>
        private static System.Windows.Media.Color[] _systemColors;
        #endregion

        #region 颜色变化的基本函数


        /// <summary>
        /// 将浮点数颜色转换到量化颜色
        /// </summary>
        public static Color FloatToColor(float r, float g, float b, float a)
        {
            // Components are expected in 0..1; each is scaled by 255 and truncated, so 1.0 gives
            // 255 and 0.5 gives 127.5, which becomes 127.
            return Color.FromArgb((byte)(a * 255f), (byte)(r * 255f), (byte)(g * 255f), (byte)(b * 255f));
        }

        /// <summary>
        /// 量化颜色转成数值描色形式，颜色序是A8.R8.G8.B8
        /// </summary>
        public static int ColorToInt(Color c)
        {
            // The packing is done entirely by WpfSystemHelper; this class only forwards the call.
            return WpfSystemHelper.ColorToInt(c);
        }

        /// <summary>
        /// 量化颜色转成数值描色形式，颜色序是B8.G8.R8.A8
        /// </summary>
        public static int ColorToTextureInt(Color c)
        {
            // Same forwarding, to the byte order used for textures.
            return WpfSystemHelper.ColorToTextureInt(c);
        }

        /// <summary>
        /// 数值描色形式的颜色序是A8.R8.G8.B8
        /// </summary>
        public static Color IntToColor(int colorAsInt)
        {
            // Each shift brings one byte to the bottom and & 0xff keeps only that byte, so a
            // negative int (alpha 128 or more) unpacks correctly: 0xFF102030 gives A 255, R 16, G
            // 32, B 48.
            return Color.FromArgb((byte)(colorAsInt >> 24 & 0xff), (byte)(colorAsInt >> 16 & 0xff), (byte)(colorAsInt >> 8 & 0xff), (byte)(colorAsInt & 0xff));
        }

        /// <summary>
        /// 颜色插值
        /// </summary>
        public static Color GetInterplationColor(Color minColor, Color maxColor, float ratio)
        {
            // Clamping the ratio keeps every channel between the two endpoint colors.
            if (ratio < 0) ratio = 0;
            if (ratio > 1) ratio = 1;

            // Each channel moves linearly and is truncated: with min R 0, max R 200 and ratio
            // 0.25, R is 50; a ratio of 1 reproduces maxColor.
            byte a = (byte)(minColor.A + (maxColor.A - minColor.A) * ratio);
            byte r = (byte)(minColor.R + (maxColor.R - minColor.R) * ratio);
            byte g = (byte)(minColor.G + (maxColor.G - minColor.G) * ratio);
            byte b = (byte)(minColor.B + (maxColor.B - minColor.B) * ratio);
            return Color.FromArgb(a, r, g, b); 
        }
        #endregion

        #region SystemColor

        /// <summary>
        /// 初始化系统色，从蓝色经青色、绿色、黄色渐变到红色
        /// </summary>
        private static void CheckColors()
        {
            // Once built, the palette is reused, so the table below runs only on the first call.
            if (_systemColors != null)
            {
                return;
            }

            // Entries step by roughly 32 in one channel at a time: 0–8 raise green with blue full,
            // 8–16 lower blue, 16–24 raise red, and 24–31 lower green, ending at pure red.
            _systemColors = new Color[SYSTEM_COLOR_COUNT];
            _systemColors[0] = Color.FromArgb(255, 0, 0, 255);
            _systemColors[1] = Color.FromArgb(255, 0, SYSTEM_COLOR_COUNT, 255);
            _systemColors[2] = Color.FromArgb(255, 0, 64, 255);
            _systemColors[3] = Color.FromArgb(255, 0, 96, 255);
            _systemColors[4] = Color.FromArgb(255, 0, 128, 255);
            _systemColors[5] = Color.FromArgb(255, 0, 160, 255);
            _systemColors[6] = Color.FromArgb(255, 0, 192, 255);
            _systemColors[7] = Color.FromArgb(255, 0, 224, 255);
            _systemColors[8] = Color.FromArgb(255, 0, 255, 255);
            _systemColors[9] = Color.FromArgb(255, 0, 255, 224);
            _systemColors[10] = Color.FromArgb(255, 0, 255, 192);
            _systemColors[11] = Color.FromArgb(255, 0, 255, 160);
            _systemColors[12] = Color.FromArgb(255, 0, 255, 128);
            _systemColors[13] = Color.FromArgb(255, 0, 255, 96);
            _systemColors[14] = Color.FromArgb(255, 0, 255, 64);
            _systemColors[15] = Color.FromArgb(255, 0, 255, SYSTEM_COLOR_COUNT);
            _systemColors[16] = Color.FromArgb(255, 0, 255, 0);
            _systemColors[17] = Color.FromArgb(255, SYSTEM_COLOR_COUNT, 255, 0);
            _systemColors[18] = Color.FromArgb(255, 64, 255, 0);
            _systemColors[19] = Color.FromArgb(255, 96, 255, 0);
            _systemColors[20] = Color.FromArgb(255, 128, 255, 0);
            _systemColors[21] = Color.FromArgb(255, 160, 255, 0);
            _systemColors[22] = Color.FromArgb(255, 192, 255, 0);
            _systemColors[23] = Color.FromArgb(255, 228, 255, 0);
            _systemColors[24] = Color.FromArgb(255, 255, 255, 0);
            _systemColors[25] = Color.FromArgb(255, 255, 224, 0);
            _systemColors[26] = Color.FromArgb(255, 255, 192, 0);
            _systemColors[27] = Color.FromArgb(255, 255, 160, 0);
            _systemColors[28] = Color.FromArgb(255, 255, 128, 0);
            _systemColors[29] = Color.FromArgb(255, 255, 96, 0);
            _systemColors[30] = Color.FromArgb(255, 255, 64, 0);
            _systemColors[31] = Color.FromArgb(255, 255, 0, 0);
        }

        /// <summary>
        /// 返回一个系统色，索引超出范围时取边界值
        /// </summary>
        public static Color GetSystemColor(int index)
        {
            CheckColors();
            // Out-of-range indexes are clamped rather than rejected: -5 returns entry 0 (blue) and
            // 40 returns entry 31 (red).
            if (index < 0) index = 0;
            if (index >= SYSTEM_COLOR_COUNT)
            {
                index = SYSTEM_COLOR_COUNT - 1;
            }
            return _systemColors[index];
        }
        #endregion
    }
}
