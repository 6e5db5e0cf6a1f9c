/*
 * Decides whether encoded image bytes carry real transparency and returns a FreeImageBitmap for
 * them. An image counts as transparent when more than one percent of its pixels have alpha below
 * 255, and the scan stops as soon as that count is passed. PNG data is tested through a GDI+
 * bitmap read as 32-bit ARGB, other formats through FreeImage decoding and per-pixel reads.
 * Transparent images come back as decoded by TextureHelper.OpenImage, opaque ones as a new
 * FreeImageBitmap rebuilt from a GDI+ bitmap, and the caller owns the result.
 */
using FreeImageAPI;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Ralrarix.ToolLib.Texture
{
    public class PngHelper
    {
        /// <summary>
        /// Decodes with GDI+ before scanning; data GDI+ cannot decode throws rather than returning
        /// false.
        /// </summary>
        public static bool IsTruePng(byte[] data)
        {
            Bitmap srcImage = new Bitmap(new MemoryStream(data));
            bool result = IsTruePng(srcImage);
            srcImage.Dispose();
            return result;
        }
        public static bool IsTruePng(FreeImageBitmap srcImage)
        {
            // Works on a copy so the conversion to a standard bitmap type leaves the caller's
            // image unchanged.
            FreeImageBitmap clone = new FreeImageBitmap(srcImage);
            clone.ConvertType(FREE_IMAGE_TYPE.FIT_BITMAP, true);
            Bitmap srcBmp = clone.ToBitmap();
            bool result = IsTruePng(srcBmp);
            srcBmp.Dispose();
            clone.Dispose();
            return result;
        }
        private static unsafe bool IsTruePng(Bitmap srcBmp)
        {
            int width = srcBmp.Width;
            int height = srcBmp.Height;
            BitmapData srcdata = srcBmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Threshold is one percent of the pixel count, truncated: a 100x100 image needs 101
            // non-opaque pixels, while any image under 100 pixels gets a threshold of 0, so a
            // single such pixel is enough.
            int total = (int)(width * height * 0.01);
            int count = 0;
            byte* p = (byte*)(void*)srcdata.Scan0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0, n = 0; j < width; j++, n += 4)
                {
                    // In Format32bppArgb each pixel is four bytes ordered B, G, R, A, so offset n
                    // + 3 is its alpha.
                    if (p[n + 3] < 255)
                    {
                        count++;
                        if (count > total)
                        {
                            return true;
                        }
                    }
                }
                p += srcdata.Stride;
            }
            return false;
        }
        public static FreeImageBitmap ConvertPngToJpegIfNotTransparent(byte[] data, string ext, out bool isTransparent)
        {
            isTransparent = false;
            // Only the exact lowercase string ".png" takes this branch; anything else, including
            // ".PNG", goes to the FreeImage path.
            if (".png" == ext)
            {
                if (IsTruePng(data))
                {
                    isTransparent = true;
                    return TextureHelper.OpenImage(data);
                }
                else
                {
                    // The GDI+ decode is copied into a new FreeImageBitmap, so the GDI+ bitmap can
                    // be disposed at once.
                    Bitmap b = new Bitmap(new MemoryStream(data));
                    FreeImageBitmap t = new FreeImageBitmap(b);
                    b.Dispose();
                    return t;
                }
            }
            return ConvertOtherFormatToJpegIfNotTransparent(data, out isTransparent);
        }

        private static bool IsOtherTypeTrueTransparent(FreeImageBitmap srcFreeBitmap)
        {
            // An image without an alpha channel is opaque; GetPixel reports alpha 0 for 24-bit
            // pixels, so they must not reach the test below.
            using (Bitmap probe = srcFreeBitmap.ToBitmap())
            {
                if (!Image.IsAlphaPixelFormat(probe.PixelFormat))
                {
                    return false;
                }
            }
            int width = srcFreeBitmap.Width;
            int height = srcFreeBitmap.Height;
            int total = (int)(width * height * 0.01);
            int count = 0;
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    Color pcolor = srcFreeBitmap.GetPixel(i, j);
                    if (pcolor.A < 255)
                    {
                        ++count;
                        if (count > total)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        private static FreeImageBitmap ConvertOtherFormatToJpegIfNotTransparent(byte[] data, out bool isTransparent)
        {
            isTransparent = false;
            FreeImageBitmap bitmap = TextureHelper.OpenImage(data);
            // Undecodable data yields null with isTransparent left false.
            if (null == bitmap)
            {
                return null;
            }
            if (IsOtherTypeTrueTransparent(bitmap))
            {
                isTransparent = true;
                return bitmap; //not converted, it may break the original data
            }
            // Opaque images are round-tripped through GDI+ into a new bitmap and the decoded one
            // is disposed; the caller owns only the copy.
            Bitmap tempBitmap = bitmap.ToBitmap();
            FreeImageBitmap fb = new FreeImageBitmap(tempBitmap);
            tempBitmap.Dispose();
            bitmap.Dispose();
            return fb;
        }
    }
}
