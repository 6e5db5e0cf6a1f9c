/*
 * Packs WPF colours into 32-bit ints in two byte orders, and fades a whole bitmap by scaling every
 * pixel channel.
 */
using System.Windows.Media;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// WPF颜色与位图的辅助方法
    /// </summary>
    public static class WpfSystemHelper
    {
        /// <summary>
        /// 颜色转成数值，颜色序是A8.R8.G8.B8
        /// </summary>
        public static int ColorToInt(Color c)
        {
            // For A=0x80, R=0x10, G=0x20, B=0x30 the result is 0x80102030. Any alpha of 0x80 or
            // more sets the top bit, so the int is negative.
            return (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
        }

        /// <summary>
        /// 颜色转成纹理数值，颜色序是B8.G8.R8.A8
        /// </summary>
        public static int ColorToTextureInt(Color c)
        {
            // The same colour gives 0x30201080 here, with the channels in reverse order.
            return (c.B << 24) | (c.G << 16) | (c.R << 8) | c.A;
        }

        /// <summary>
        /// 整图乘以透明度，alpha范围：（0.0--1.0）
        /// </summary>
        public static void SetBitmapAlpha(WriteableBitmapEx bitmap, float alpha)
        {
            int[] pixels = bitmap.Pixels;
            // The pixels are premultiplied (Pbgra32), so the colour channels scale with alpha.
            for (int i = 0; i < pixels.Length; i++)
            {
                int p = pixels[i];
                // Each channel is multiplied and truncated toward zero: with alpha 0.5, a channel
                // value of 201 becomes 100.
                int a = (int)(((p >> 24) & 0xff) * alpha);
                int r = (int)(((p >> 16) & 0xff) * alpha);
                int g = (int)(((p >> 8) & 0xff) * alpha);
                int b = (int)((p & 0xff) * alpha);
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }
            // Called once, after every pixel has been written, rather than once per pixel.
            bitmap.CommitPixelUpdate();
        }
    }
}
