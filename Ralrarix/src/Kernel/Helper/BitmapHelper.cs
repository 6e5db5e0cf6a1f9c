/*
 * Edits, resizes and encodes WriteableBitmapEx images by working on their int pixel arrays. Pixels
 * are stored row by row, so pixel (x, y) is at index y * width + x. BitmapData wraps that indexing
 * for FilterByMask, while the other pixel methods compute the index inline and call
 * CommitPixelUpdate once all writes are done. Colours are converted between int and Color through
 * ColorHelper. The power-of-two sizing methods all build on GetTwoTimesImageSize and hand the
 * chosen size to StretchBitmap, which scales by rendering a WPF Image through a ScaleTransform.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using Ralrarix.Kernel;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 像素填充
    /// </summary>
    public class BitmapData
    {
        /// <summary>
        /// Holds the array taken from the bitmap's Pixels at construction, plus its dimensions, so
        /// every later read and write goes to that array.
        /// </summary>
        int[] pixels;
        int width;
        int height;
        public BitmapData(WriteableBitmapEx bitmap)
        {
            pixels = bitmap.Pixels;
            width = bitmap.PixelWidth;
            height = bitmap.PixelHeight;
        }
        /// <summary>
        /// No bounds check is made, so callers must keep x in [0, width) and y in [0, height); an x
        /// past the row end lands in the next row's pixels.
        /// </summary>
        public void SetPixel(int x, int y, Color c)
        {
            pixels[y * width + x] = ColorHelper.ColorToInt(c);
        }

        public Color GetPixel(int x, int y)
        {
            return ColorHelper.IntToColor(pixels[y * width + x]);
        }
    }

    /// <summary>
    /// 位图操作类
    /// </summary>
    public class BitmapHelper
    {
        /// <summary>
        /// A pixel matches when each of R, G and B differs from matchColor by at most tolerance,
        /// and alpha is ignored; for example, with matchColor (255,255,255) and tolerance 10, the
        /// pixel (250,248,255) gives differences 5, 7 and 0 and is replaced.
        /// </summary>
        public static void ReplaceColor(WriteableBitmapEx bitmap, Color matchColor, Color destColor, int tolerance, bool outlineOnly)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int x = 0;
            // In outline mode only the matching runs that touch a row's left or right edge are
            // replaced, and matching pixels further inside the row are left as they are.
            if (outlineOnly)
            {
                for (int y = 0; y < height; y++)
                {
                    int offset = y * width;
                    // This scan stops at the first pixel that does not match, leaving x on that
                    // pixel, or on width when the whole row matched.
                    for (x = 0; x < width; x++)
                    {
                        int index = offset + x;
                        if (!AdjustOneTransparentColor(bitmap.Pixels, index, matchColor,
                          destColor, tolerance))
                            break;
                    }
                    // The right scan stops at x, so a row that matched completely is not scanned
                    // twice (width - 1 >= width is false).
                    for (int right = width - 1; right >= x; right--)
                    {
                        int index = offset + right;
                        if (!AdjustOneTransparentColor(bitmap.Pixels, index, matchColor,
                          destColor, tolerance))
                            break;
                    }
                }
            }
            else
            {
                for (int y = 0; y < height; y++)
                {
                    int offset = y * width;
                    for (x = 0; x < width; x++)
                    {
                        int index = offset + x;
                        AdjustOneTransparentColor(bitmap.Pixels, index, matchColor, destColor, tolerance);
                    }
                }
            }
            // Runs once after all rows, so the array edits are pushed in a single update.
            bitmap.CommitPixelUpdate();
        }

        /// <summary>
        /// Returns true only when the pixel was replaced, which the outline scans use as their
        /// signal to keep going.
        /// </summary>
        static bool AdjustOneTransparentColor(int[] pixels, int index, Color matchColor, Color destColor, int tolerance)
        {
            var c = ColorHelper.IntToColor(pixels[index]);
            // Channel differences are taken as absolute values, so any negative tolerance makes
            // every pixel fail the match.
            var red = Math.Abs(matchColor.R - c.R);
            var green = Math.Abs(matchColor.G - c.G);
            var blue = Math.Abs(matchColor.B - c.B);
            if (red <= tolerance &&
              green <= tolerance &&
              blue <= tolerance)
            {
                pixels[index] = ColorHelper.ColorToInt(destColor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recolours the whole image to newColor's RGB but keeps each pixel's own alpha, so shape
        /// and soft edges stay the same; the alpha of newColor itself is never used.
        /// </summary>
        public static void ReplaceMainColorRGB(WriteableBitmapEx bitmap, ColorF newColor)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            var c = newColor.ToColor();
            //纯色
            for (int y = 0; y < height; y++)
            {
                int offset = y * width;
                for (int x = 0; x < width; x++)
                {
                    int index = offset + x;
                    var srcC = ColorHelper.IntToColor(bitmap.Pixels[index]);
                    var destC = System.Windows.Media.Color.FromArgb(srcC.A, c.R, c.G, c.B);
                    //优化：判断是否是0,0,0,0
                    if (destC.A == 0)
                    {
                        // A pixel with zero alpha is written as plain 0 instead of being packed
                        // through ColorHelper.
                        bitmap.Pixels[index] = 0;
                    }
                    else
                    {
                        bitmap.Pixels[index] = ColorHelper.ColorToInt(destC);
                    }

                }
            }
            bitmap.CommitPixelUpdate();

        }

        /// <summary>
        /// Returns null when the source and mask sizes differ; otherwise it builds a new bitmap of
        /// the same size.
        /// </summary>
        public static WriteableBitmapEx FilterByMask(WriteableBitmapEx bitmapSrc, WriteableBitmapEx bitmapMask)
        {
            if (bitmapSrc.PixelWidth != bitmapMask.PixelWidth ||
                bitmapSrc.PixelHeight != bitmapMask.PixelHeight)
                return null;
            WriteableBitmapEx bitmap = new WriteableBitmapEx(bitmapSrc.PixelWidth,
                bitmapSrc.PixelHeight);

            int width = bitmapSrc.PixelWidth;
            int height = bitmapSrc.PixelHeight;

            BitmapData dataDest = new BitmapData(bitmap);
            BitmapData dataMask = new BitmapData(bitmapMask);
            BitmapData dataSrc = new BitmapData(bitmapSrc);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var tc = dataMask.GetPixel(x, y);
                    // Only mask pixels with alpha above 0 copy the source pixel, and every other
                    // destination pixel keeps the value it had when the new bitmap was created.
                    if (tc.A > 0)
                    {
                        var c = dataSrc.GetPixel(x, y);
                        dataDest.SetPixel(x, y, c);
                    }
                }
            }

            bitmap.CommitPixelUpdate();

            return bitmap;
        }

        /// <summary>
        /// The new alpha is the brightest channel scaled by alphaRatio, and RGB is kept. For
        /// (200,100,50), a ratio of 0.5 gives alpha 100, while a ratio of 1.5 gives 300, which is
        /// clamped to 255. The method always returns true.
        /// </summary>
        static bool SetOneTransparentByColor(int[] pixels, int index, float alphaRatio)
        {
            System.Windows.Media.Color c = ColorHelper.IntToColor(pixels[index]);
            var tmp = Math.Max(Math.Max(c.R, c.G), c.B);//求得3个分量中的最大的作为alpha通道，离白色近的越白，离黑色近的越黑
            int alpha = (int)(tmp * alphaRatio);
            if (alpha > 255) alpha = 255;
            System.Windows.Media.Color newColor = System.Windows.Media.Color.FromArgb((byte)alpha, c.R, c.G, c.B);

            pixels[index] = ColorHelper.ColorToInt(newColor);
            return true;
        }
        /// <summary>
        /// Applies SetOneTransparentByColor to every pixel, so dark pixels become more transparent
        /// and bright ones more opaque.
        /// </summary>
        public static void MakeBitmapTransparentByColor(WriteableBitmapEx bitmap, float alphaRatio)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int x = 0;

            for (int y = 0; y < height; y++)
            {
                int offset = y * width;
                for (x = 0; x < width; x++)
                {
                    int index = offset + x;
                    SetOneTransparentByColor(bitmap.Pixels, index, alphaRatio);
                }
            }
            bitmap.CommitPixelUpdate();
        }

        /// <summary>
        /// Alpha表的范围：（0.0--1.0）
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="alpha"></param>
        public static void SetBitmapAlpha(WriteableBitmapEx bitmap, float alpha)
        {
            // All the work is done by WpfSystemHelper, and this method adds no checks of its own.
            WpfSystemHelper.SetBitmapAlpha(bitmap, alpha);
        }

        /// <summary>
        /// 返回一个图像有效的边长
        /// 说明：非2的整数次幂的图像经常出现使用不方便等问题，因此需要调整尺寸
        /// </summary>
        /// <param name="rawSize"></param>
        /// <param name="goodSize"></param>
        /// <returns></returns>
        public static bool GetTwoTimesImageSize(int rawSize, out int goodSize)
        {
            int iSize = 1;
            while (iSize <= rawSize)
            {
                if (iSize == rawSize)
                {
                    goodSize = rawSize;//两次幂的情况
                    return false;
                }
                iSize <<= 1;
            }
            //在两个相邻2次幂之间的情况，使用较大尺寸
            if ((double)rawSize / iSize < 0.6)
                goodSize = iSize >> 1;
            else
                goodSize = iSize;

            return true;
        }

        /// <summary>
        /// 为了加快数据处理速度，应该保证图像的大小为2的整次幂
        /// 该函数求
        /// </summary>
        /// <param name="pBitmapSrc"></param>
        /// <param name="verifiedWidth"></param>
        /// <param name="verifiedHeight"></param>
        /// <returns></returns>
        public static bool GetVerifiedSize(WriteableBitmapEx pBitmapSrc, out int verifiedWidth, out int verifiedHeight)
        {
            // Both outputs are 0 when the bitmap is null; otherwise they take the power-of-two
            // sizes, and whether each side was already a power of two is not reported.
            verifiedWidth = verifiedHeight = 0;
            if (pBitmapSrc == null)
                return false;
            int width = pBitmapSrc.PixelWidth;
            int height = pBitmapSrc.PixelHeight;
            GetTwoTimesImageSize(width, out verifiedWidth);
            GetTwoTimesImageSize(height, out verifiedHeight);
            return true;
        }

        /// <summary>
        /// 测试图像是否满足2的整次幂
        /// </summary>
        /// <param name="pBitmapSrc"></param>
        /// <returns></returns>
        public static bool IsVerifiedSize(WriteableBitmapEx pBitmapSrc)
        {
            if (pBitmapSrc == null)
                return false;
            int width = pBitmapSrc.PixelWidth;
            int height = pBitmapSrc.PixelHeight;
            int goodWidth; bool bWidthBetween2Time = GetTwoTimesImageSize(width, out goodWidth);
            int goodHeight; bool bHeightBetween2Time = GetTwoTimesImageSize(height, out goodHeight);

            // True only when neither side needed adjusting, meaning both the width and the height
            // are exact powers of two.
            return !(bWidthBetween2Time | bHeightBetween2Time);

        }

        /// <summary>
        /// 提供一个直接以想要的大小拉伸的方法，不刻意遵循系统的原则
        /// </summary>
        /// <param name="pBitmapSrc"></param>
        /// <param name="destWidth"></param>
        /// <param name="destHeight"></param>
        /// <returns></returns>
        public static WriteableBitmapEx StretchBitmap(WriteableBitmapEx pBitmapSrc, int destWidth, int destHeight)
        {
            // Returns null for a null or empty source, or for a non-positive target size.
            if (pBitmapSrc == null ||
                pBitmapSrc.PixelWidth <= 0 || pBitmapSrc.PixelHeight <= 0)
                return null;
            if (destWidth <= 0 || destHeight <= 0)
                return null;
            // When the size already matches, the same instance is returned instead of a new
            // bitmap, so the caller may get the source object back.
            if (pBitmapSrc.PixelWidth == destWidth &&
                pBitmapSrc.PixelHeight == destHeight)
                return pBitmapSrc;
            WriteableBitmapEx bitmap = new WriteableBitmapEx(destWidth, destHeight);
            ScaleTransform trans = new ScaleTransform();

            // The scale factors map the source onto the target, for example 300x200 to 256x256
            // gives ScaleX of about 0.853 and ScaleY of 1.28.
            trans.ScaleX = (double)destWidth / pBitmapSrc.PixelWidth;
            trans.ScaleY = (double)destHeight / pBitmapSrc.PixelHeight;

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = pBitmapSrc.ImageSource;
            // The source is drawn through a temporary Image element, so scaling is done by WPF
            // rendering and not by per-pixel code here.
            bitmap.Render(image, trans);
            bitmap.CommitRender();

            return bitmap;
        }


        /// <summary>
        /// 图像拉伸，将原始图像拉伸到指定大小的图像上
        /// </summary>
        /// <param name="pBitmapSrc"></param>
        /// <param name="pBtimapDest"></param>
        /// <returns></returns>
        public static bool StretchBitmap(WriteableBitmapEx pBitmapSrc, WriteableBitmapEx pBtimapDest)
        {
            // Unlike the overload above, this renders into an existing bitmap of any size, and it
            // returns false only for a null or empty source or a null destination.
            if (pBitmapSrc == null ||
                pBitmapSrc.PixelWidth <= 0 || pBitmapSrc.PixelHeight <= 0 ||
                pBtimapDest == null)
                return false;
            ScaleTransform trans = new ScaleTransform();
            trans.ScaleX = (double)pBtimapDest.PixelWidth / pBitmapSrc.PixelWidth;
            trans.ScaleY = (double)pBtimapDest.PixelHeight / pBitmapSrc.PixelHeight;
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = pBitmapSrc.ImageSource;
            pBtimapDest.Render(image, trans);
            pBtimapDest.CommitRender();
            return true;
        }

        /// <summary>
        /// 生成一个满足2的整次幂的图像,如果图像已经满足要求，则返回null
        /// </summary>
        /// <param name="pBitmapSrc"></param>
        /// <returns></returns>
        public static WriteableBitmapEx CreateVerifiedBitmap(WriteableBitmapEx pBitmapSrc, int minSize = 1)
        {
            // Returns null both for a null source and for a source whose sides are already powers
            // of two, so callers must treat null as "use the original" in the second case.
            if (pBitmapSrc == null)
                return null;
            int width = pBitmapSrc.PixelWidth;
            int height = pBitmapSrc.PixelHeight;
            int goodWidth; bool bWidthBetween2Time = GetTwoTimesImageSize(width, out goodWidth);
            int goodHeight; bool bHeightBetween2Time = GetTwoTimesImageSize(height, out goodHeight);
            // minSize is applied only when a resize is needed anyway. For example, 300x512 with
            // minSize 1 becomes 256x512.
            if (bWidthBetween2Time || bHeightBetween2Time)
            {
                //保障最小值
                if (goodWidth < minSize) goodWidth = minSize;
                if (goodHeight < minSize) goodHeight = minSize;
                return StretchBitmap(pBitmapSrc, goodWidth, goodHeight);
            }

            return null;
        }

        //在调整尺寸的过程中保持宽度和高度的比例关系不变，如果长宽小于边长，那么自动调节为2次幂
        public static WriteableBitmapEx CreateVerifiedBitmapMaintainRawSize(WriteableBitmapEx pBitmapSrc)
        {
            // Returns null when there is no source or both sides are already powers of two.
            if (pBitmapSrc == null)
                return null;
            int width = pBitmapSrc.PixelWidth;
            int height = pBitmapSrc.PixelHeight;
            int goodWidth;
            int goodHeight;
            bool bWidthBetween2Time = GetTwoTimesImageSize(width, out goodWidth);
            bool bHeightBetween2Time = GetTwoTimesImageSize(height, out goodHeight);

            if (bWidthBetween2Time || bHeightBetween2Time)//只要有一个条件满足，都需要重新调整图形大小
            {
                //两者的较大者
                int maxT = Math.Max(goodWidth, goodHeight);
                int beginX = maxT / 2;
                int beginY = maxT / 2;

                int newWidth, newHeight;
                // When both sides are smaller than the larger chosen power, the original size is
                // kept. For example, 100x40 gives chosen sizes 128 and 64, so maxT is 128; both
                // sides are below it, and StretchBitmap then returns the source itself.
                if (width < maxT && height < maxT)
                {
                    beginX = width / 2;
                    beginY = height / 2;
                    newWidth = width;
                    newHeight = height;
                }
                else
                {
                    // Otherwise the longer side is scaled to maxT and the shorter side keeps the
                    // ratio. For example, 300x200 gives maxT 256 and a factor of 0.853, so the
                    // result is 256x170, with the int cast truncating.
                    double factorF = (double)maxT / (double)Math.Max(width, height);
                    int tw = (int)(width * factorF);
                    int th = (int)(height * factorF);
                    beginX = tw / 2;
                    beginY = th / 2;
                    newWidth = tw;
                    newHeight = th;
                }

                return StretchBitmap(pBitmapSrc, newWidth, newHeight);
            }

            return null;
        }

        //由矩阵计算位图，用于存储为String格式
        public static int[,] ToArray(WriteableBitmapEx bitmap)
        {

            int width = bitmap.PixelWidth;
            var height = bitmap.PixelHeight;

            // The first array index is x (column) and the second is y (row), which is the opposite
            // of the row-major pixel order.
            int[,] arr = new int[width, height];
            for (int y = 0; y < height; y++)
            {
                int offset = y * width;
                for (int x = 0; x < width; x++)
                {
                    arr[x, y] = bitmap.Pixels[offset + x];
                }
            }

            return arr;
        }
        //用矩阵实现位图,用于String转位图格式
        public static WriteableBitmapEx FromArray(int[,] array)
        {
            // GetLength(0) is read as the width and GetLength(1) as the height, matching the [x,
            // y] layout that ToArray produces.
            int width = array.GetLength(0);
            int height = array.GetLength(1);

            WriteableBitmapEx bitmap = new WriteableBitmapEx(width, height);
            for (int y = 0; y < height; y++)
            {
                int offset = y * width;
                for (int x = 0; x < width; x++)
                {
                    bitmap.Pixels[offset + x] = array[x, y];
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Encodes the image as JPEG into a memory stream.
        /// </summary>
        /// <param name="srcImage">The image to save.</param>
        /// <param name="qualityLevel">The quality level to use, which can range from 0 to 100. Default is 60.</param>
        public static System.IO.Stream SaveToJpg(System.Windows.Media.Imaging.BitmapSource srcImage, int qualityLevel = 60)
        {
            // The encoded image is written into a new MemoryStream, which is left positioned at
            // the end of the written data, so readers must rewind it before reading.
            System.IO.Stream stream = new System.IO.MemoryStream();
            System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
            encoder.QualityLevel = qualityLevel;
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(srcImage));
            encoder.Save(stream);

            return stream;

        }

        public static System.IO.Stream SaveToPng(System.Windows.Media.Imaging.BitmapSource srcImage)
        {
            // Same as SaveToJpg, but uses the lossless PNG encoder with no quality setting.
            System.IO.Stream stream = new System.IO.MemoryStream();
            System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(srcImage));
            encoder.Save(stream);

            return stream;
        }
    }
}
