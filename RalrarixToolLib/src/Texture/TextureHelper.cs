/*
 * Converts between encoded image bytes and FreeImage bitmaps and sizes textures to powers of two.
 * OpenImage decodes bytes, or a file read through StorageHelper, and returns null on failure; the
 * ToPng, ToJpeg, ToWebP and ToBmp methods encode a bitmap and return null instead of throwing. PNG
 * and JPEG output first pass through CopyToRgbBitmap, which flattens the image to 24-bit RGB, so
 * alpha is dropped. The PNG, JPEG and WebP encoders convert the caller's bitmap type in place, and
 * each returned FreeImageBitmap belongs to the caller.
 */
using System;
using System.Linq;
using FreeImageAPI;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Helper;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitmapData = System.Drawing.Imaging.BitmapData;

namespace Ralrarix.ToolLib.Texture
{
    public class TextureHelper
    {
        /// <summary>
        /// remember to call freeImage.Dispose()
        /// </summary>
        public static FreeImageBitmap OpenImage(string filePath)
        {
            return OpenImage(StorageHelper.ReadFileData(filePath));
        }
        /// <summary>
        /// remember to call freeImage.Dispose()
        /// </summary>
        public static FreeImageBitmap OpenImage(byte[] data)
        {
            if (null == data)
            {
                return null;
            }
            Stream s = new MemoryStream(data);
            s.Seek(0, SeekOrigin.Begin);
            try
            {
                s.Seek(0, SeekOrigin.Begin);
                // Any decoding exception is swallowed and reported as null, so callers must check
                // the result.
                return new FreeImageBitmap(s);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static byte[] ToPngBytes(FreeImageBitmap srcImage)
        {
            try
            {
                if (null != srcImage)
                {
                    MemoryStream s = new MemoryStream();
                    FreeImageBitmap newBitmap = CopyToRgbBitmap(srcImage, PixelFormat.Format24bppRgb);
                    // Saved at the strongest zlib level; because of the 24-bit copy the PNG
                    // carries no alpha channel.
                    newBitmap.Save(s, FREE_IMAGE_FORMAT.FIF_PNG, FREE_IMAGE_SAVE_FLAGS.PNG_Z_BEST_COMPRESSION);
                    newBitmap.Dispose();//other wise , freebitmap.Dispose can not be called!else resource leak
                    return s.ToArray();
                }
            }
            catch
            {
            }
            return null;
        }
        public static byte[] ToWebPBytes(FreeImageBitmap srcImage)
        {
            try
            {
                if (null != srcImage)
                {
                    // Changes the caller's bitmap to a standard type in place so ToBitmap can give
                    // the encoder a GDI+ bitmap, passed with the value 75.
                    srcImage.ConvertType(FREE_IMAGE_TYPE.FIT_BITMAP, true);
                    Bitmap newBitmap = srcImage.ToBitmap();
                    if (null != newBitmap)
                    {
                        byte[] result;
                        using (WebP r = new WebP())
                        {
                            result = r.EncodeLossy(newBitmap, 75);
                        }
                        newBitmap.Dispose();
                        return result;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
            }
            return null;
        }

        public static byte[] ToBmpBytes(FreeImageBitmap srcImage)
        {
            try
            {
                MemoryStream s = new MemoryStream();
                // A null or unsaveable source ends in the catch and returns null.
                srcImage.Save(s, FREE_IMAGE_FORMAT.FIF_BMP, FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYNORMAL);
                byte[] result = s.ToArray();
                s.Close();
                return result;
            }
            catch
            {
            }
            return null;
        }
        public static byte[] ToJpegBytes(FreeImageBitmap srcImage, FREE_IMAGE_SAVE_FLAGS flags = FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYGOOD)
        {
            try
            {
                if (null != srcImage)
                {
                    MemoryStream s = new MemoryStream();
                    FreeImageBitmap newBitmap = CopyToRgbBitmap(srcImage, PixelFormat.Format24bppRgb);
                    newBitmap.Save(s, FREE_IMAGE_FORMAT.FIF_JPEG, flags);
                    newBitmap.Dispose();
                    return s.ToArray();
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        private static unsafe FreeImageBitmap CopyToRgbBitmap(FreeImageBitmap srcImage, PixelFormat pixelFormat)
        {
            // Precondition for ToBitmap: non-standard types such as 16-bit or float images are
            // converted, with linear scaling, on the caller's bitmap.
            srcImage.ConvertType(FREE_IMAGE_TYPE.FIT_BITMAP, true);
            Bitmap srcBmp = srcImage.ToBitmap();
            int width = srcImage.Width;
            int height = srcImage.Height;
            // Locking with the requested format makes GDI+ deliver pixels already converted to it,
            // so with Format24bppRgb any alpha is discarded here.
            BitmapData srcdata = srcBmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, pixelFormat);
            FreeImageBitmap retvalFreeBitmap = new FreeImageBitmap(width, height, PixelFormat.Format24bppRgb);
            Bitmap destBitmap = retvalFreeBitmap.ToBitmap();
            BitmapData destdata = destBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, pixelFormat);
            byte* lin = (byte*)(void*)srcdata.Scan0;
            byte* lout = (byte*)(void*)destdata.Scan0;
            // Both bitmaps share width and format, so copying up to the smaller stride covers
            // every pixel byte of a row.
            int cc = Math.Min(srcdata.Stride, destdata.Stride);
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < cc; x++)
                {
                    lout[x] = lin[x];
                }
                lin += srcdata.Stride;
                lout += destdata.Stride;
            }
            srcBmp.UnlockBits(srcdata);
            destBitmap.UnlockBits(destdata);
            MemoryStream s1 = new MemoryStream();
            // The FreeImage bitmap only served to create destBitmap; it is replaced by one built
            // from the filled GDI+ bitmap before both GDI+ bitmaps are disposed.
            retvalFreeBitmap.Dispose();
            retvalFreeBitmap = new FreeImageBitmap(destBitmap);
            srcBmp.Dispose();
            destBitmap.Dispose();
            return retvalFreeBitmap;
        }
        private static int ToNearestPowerTwoSize(int rawSize)
        {
            int power2Size = 0;
            // Rounds up only when the size reaches three quarters of the next power of two: 100
            // gives 128 (0.78), 80 gives 64 (0.625), 96 gives 128 (exactly 0.75), and 64 stays 64.
            // Zero or negative sizes give 0.
            if (rawSize <= 0)
            {
                return 0;
            }
            int cur = 1;
            // Leaves cur as the smallest power of two above rawSize.
            while (cur <= rawSize)
            {
                if (cur == rawSize)
                {
                    power2Size = rawSize;
                }
                cur = cur << 1;
            }
            if (rawSize / (double)cur >= 0.75)
            {
                power2Size = cur;
            }
            else
            {
                power2Size = cur >> 1;
            }
            return power2Size;
        }
        private static void CalcMinSizeInRange(FreeImageBitmap srcFreeImageBitmap, int maxSizeForMin, out int destWidth, out int destHeight)
        {
            destWidth = destHeight = 0;
            if (null == srcFreeImageBitmap)
            {
                return;
            }
            int width = srcFreeImageBitmap.Width;
            int height = srcFreeImageBitmap.Height;
            destWidth = ToNearestPowerTwoSize(width);
            destHeight = ToNearestPowerTwoSize(height);
            int smallerSide = Math.Min(destWidth, destHeight);
            int divCount = 1;
            // Halves both sides together until the smaller fits maxSizeForMin: 1000x600 with limit
            // 256 rounds to 1024x512, and one halving gives 512x256.
            for (; smallerSide > maxSizeForMin; smallerSide = smallerSide / 2)
            {
                divCount *= 2;
            }
            destWidth = destWidth / divCount;
            destHeight = destHeight / divCount;
        }

        public static void VerifyMinSizeTextureInPlace(FreeImageBitmap srcFreeImageBitmap, int maxSize)
        {
            if (null == srcFreeImageBitmap)
            {
                return;
            }
            // Images whose smaller side already fits are left untouched, even when not
            // power-of-two sized.
            if (Math.Min(srcFreeImageBitmap.Width, srcFreeImageBitmap.Height) <= maxSize)
            {
                return;
            }
            int w, h;
            TextureHelper.CalcMinSizeInRange(srcFreeImageBitmap, maxSize, out w, out h);
            if (w != srcFreeImageBitmap.Width || h != srcFreeImageBitmap.Height)
            {
                // Rescales the caller's bitmap in place; no new bitmap is returned.
                srcFreeImageBitmap.Rescale(w, h, FREE_IMAGE_FILTER.FILTER_BICUBIC);
            }
        }

        public static byte[] CreateColorJpegData(int width, int height, System.Drawing.Color color)
        {
            // Fills pixel by pixel and encodes through ToJpegBytes at JPEG_QUALITYGOOD; the
            // temporary bitmap is disposed here.
            FreeImageBitmap fb = new FreeImageBitmap(width, height);
            for (int i = 0; i < width; ++i)
            {
                for (int j = 0; j < height; ++j)
                {
                    fb.SetPixel(i, j, color);
                }
            }
            byte[] data = TextureHelper.ToJpegBytes(fb);
            fb.Dispose();
            return data;
        }
    }
}
