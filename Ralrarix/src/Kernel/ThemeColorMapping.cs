/*
 * Turns a number into a colour on a fixed 32-entry ramp that runs from blue through cyan, green
 * and yellow to red. The constructor fills the table once, and GetSystemColor reads one entry,
 * wrapping any int index into range. GetInterpolateSystemColor clamps a float to the table's index
 * range and blends the two entries on either side of it. ToColor exposes that blend through the
 * IColorMapping interface.
 */
using System.Windows.Media;
using System.Windows.Resources;

namespace Ralrarix.Kernel
{
    //彩虹色盘映射
    public class ThemeColorMapping : Kernel.IColorMapping
    {
        /// <summary>
        /// COLOR_COUNT is both the table length and the divisor GetSystemColor wraps indices by. It
        /// also appears as the channel value 32 in entries 1, 15 and 17, so changing it changes
        /// those colours as well.
        /// </summary>
        public const int COLOR_COUNT = 32;
        /// <summary>
        /// A 32-step ramp running blue, cyan, green, yellow, red. Index 0 is pure blue and 31 is
        /// pure red.
        /// </summary>
        public System.Windows.Media.Color[] systemColors = new System.Windows.Media.Color[COLOR_COUNT];
        public ThemeColorMapping()
        {
            // Each instance builds its own table here. The array is public, so callers can still
            // overwrite entries after construction.
            InitColors();
        }
        private void InitColors()
        {
            // The ramp has four segments. Entries 0 to 8 raise green to 255 with blue held full,
            // and 9 to 16 lower blue to 0. Entries 17 to 24 raise red to 255, and 25 to 31 lower
            // green back to 0. Most steps are 32.
            systemColors[0] = System.Windows.Media.Color.FromArgb(255, 0, 0, 255);	
            systemColors[1] =System.Windows.Media.Color.FromArgb(255, 0, COLOR_COUNT, 255);
            systemColors[2] =System.Windows.Media.Color.FromArgb(255, 0,64, 255);	
            systemColors[3] =System.Windows.Media.Color.FromArgb(255, 0,96, 255);	
            systemColors[4] =System.Windows.Media.Color.FromArgb(255, 0,128, 255);	
            systemColors[5] =System.Windows.Media.Color.FromArgb(255, 0,160, 255);	
            systemColors[6] =System.Windows.Media.Color.FromArgb(255, 0,192, 255);	
            systemColors[7] =System.Windows.Media.Color.FromArgb(255, 0,224, 255);	
            systemColors[8] =System.Windows.Media.Color.FromArgb(255, 0,255, 255);	
            systemColors[9] =System.Windows.Media.Color.FromArgb(255, 0,255, 224);	
            systemColors[10] =System.Windows.Media.Color.FromArgb(255, 0,255, 192);	
            systemColors[11] =System.Windows.Media.Color.FromArgb(255, 0,255, 160);	
            systemColors[12] =System.Windows.Media.Color.FromArgb(255, 0,255, 128);   
            systemColors[13] =System.Windows.Media.Color.FromArgb(255, 0,255, 96);	
            systemColors[14] =System.Windows.Media.Color.FromArgb(255, 0,255, 64);	
            systemColors[15] =System.Windows.Media.Color.FromArgb(255, 0,255, COLOR_COUNT);
            systemColors[16] =System.Windows.Media.Color.FromArgb(255, 0,255, 0);	
            systemColors[17] =System.Windows.Media.Color.FromArgb(255, COLOR_COUNT,255, 0);
            systemColors[18] =System.Windows.Media.Color.FromArgb(255, 64,255, 0);	
            systemColors[19] =System.Windows.Media.Color.FromArgb(255, 96,255, 0);	
            systemColors[20] =System.Windows.Media.Color.FromArgb(255, 128,255, 0);   
            systemColors[21] =System.Windows.Media.Color.FromArgb(255, 160,255, 0);   
            systemColors[22] =System.Windows.Media.Color.FromArgb(255, 192,255, 0);	
            systemColors[23] =System.Windows.Media.Color.FromArgb(255, 228,255, 0);	
            systemColors[24] =System.Windows.Media.Color.FromArgb(255, 255,255, 0);	
            systemColors[25] =System.Windows.Media.Color.FromArgb(255, 255,224, 0);	
            systemColors[26] =System.Windows.Media.Color.FromArgb(255, 255,192, 0);	
            systemColors[27] =System.Windows.Media.Color.FromArgb(255, 255,160, 0);	
            systemColors[28] =System.Windows.Media.Color.FromArgb(255, 255,128, 0);	
            systemColors[29] =System.Windows.Media.Color.FromArgb(255, 255,96, 0);	
            systemColors[30] =System.Windows.Media.Color.FromArgb(255, 255,64, 0);    
            systemColors[31] =System.Windows.Media.Color.FromArgb(255, 255,0, 0);	
        }

        /// <summary>
        /// Any int is accepted and wrapped around the table, so 33 gives entry 1 and 64 gives entry
        /// 0, with no range exception.
        /// </summary>
        public System.Windows.Media.Color GetSystemColor(int index)
        {
            // C# % keeps the sign of the dividend, so -1 % 32 is -1; adding COLOR_COUNT maps it to
            // 31.
            index %= COLOR_COUNT;
            if (index < 0)
            {
                index += COLOR_COUNT;
            }
            return systemColors[index];
        }

        /// <summary>
        /// Fractional inputs blend two neighbouring entries, so the result changes smoothly instead
        /// of stepping every whole unit.
        /// </summary>
        public System.Windows.Media.Color GetInterpolateSystemColor(float val)
        {
            // 数值校验
            if (val < 0)
            {
                val = 0;
            }
            // val is clamped to [0, 31], the last table index, so the top of the range returns
            // red.
            if (val > COLOR_COUNT - 1)
            {
                val = COLOR_COUNT - 1;
            }

            // 插值获取颜色值
            int p1 = SystemHelper.ToInt(val);
            // When val is clamped to 31, p2 becomes 32. GetSystemColor wraps that to 0, so the
            // second lookup never leaves the array.
            int p2 = p1 + 1;
            // changep is the fraction between the two neighbouring entries. For example, 2.5 lies
            // halfway between (0,64,255) and (0,96,255), which gives (0,80,255).
            float changep = val - p1;
            System.Windows.Media.Color c1 = GetSystemColor(p1);
            System.Windows.Media.Color c2 = GetSystemColor(p2);
            // The byte cast truncates; the result stays within 0..255 because it lies between two
            // byte values.
            byte r = (byte)(c1.R + (c2.R - c1.R) *changep);     
            byte g = (byte)(c1.G + (c2.G - c1.G) * changep);
            byte b = (byte)(c1.B + (c2.B - c1.B) * changep);
            // Alpha is always set to 255 here, whatever the blended channels are.
            return System.Windows.Media.Color.FromArgb(255, r, g, b);
        }

        #region IColorMapping 成员

        /// <summary>
        /// The interface call goes through the interpolating path, so out-of-range values are
        /// clamped to the blue or red end rather than wrapped.
        /// </summary>
        public System.Windows.Media.Color ToColor(float value)
        {
            return this.GetInterpolateSystemColor(value);
        }

        #endregion
    }
}
