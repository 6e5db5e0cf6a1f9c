/*
 * Builds four levels of detail from one decoded image, then names and encodes them for storage.
 * GetLodImageItems decodes the input, flags whether it is transparent and hands the bitmap to
 * CreateLod. CreateLod derives each level from the previous one rather than from the original, and
 * disposes each bitmap once its successor exists, including the one passed in. Transparent images
 * are encoded as PNG, others as JPEG, and a representative color is taken from the smallest level.
 */
using Ralrarix.Kernel.Helper;
using FreeImageAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Ralrarix.ToolLib.Texture
{
    class TextureLod
    {
        private static byte[] SaveToBytes(FreeImageBitmap srcFreeImageBitmap, bool isPng)
        {
            // isPng receives the transparency flag; this PNG path saves the bitmap as it is,
            // without the 24-bit copy TextureHelper applies, so alpha survives.
            if (isPng)
            {
                return SaveToPng(srcFreeImageBitmap);
            }
            return TextureHelper.ToJpegBytes(srcFreeImageBitmap);
        }

        private static byte[] SaveToPng(FreeImageBitmap srcFreeImageBitmap)
        {
            if (null == srcFreeImageBitmap)
            {
                return null;
            }
            MemoryStream s = new MemoryStream();
            srcFreeImageBitmap.Save(s, FREE_IMAGE_FORMAT.FIF_PNG, FREE_IMAGE_SAVE_FLAGS.PNG_Z_BEST_COMPRESSION);
            byte[] result = s.ToArray();
            s.Close();
            return result;
        }

        private static void FreeFreeImageBitmap(FreeImageBitmap bitmap)
        {
            if (null != bitmap)
            {
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Same rounding as TextureHelper.ToNearestPowerTwoSize: up to the next power of two only
        /// when the size reaches three quarters of it.
        /// </summary>
        private static int GetNearestPowerTwoSize(int rawSize)
        {
            int power2Size = 0;
            if (rawSize <= 0)
            {
                return 0;
            }
            int cur = 1;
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


        private static void CalcScaleDownSizeKeepRatio(FreeImageBitmap srcFreeImageBitmap,
            int scaleDown, int maxSize, int minSize, out int destWidth, out int destHeight)
        {
            destWidth = destHeight = 0;
            if (null == srcFreeImageBitmap)
            {
                return;
            }
            if (scaleDown < 1)
            {
                scaleDown = 1;
            }
            int width = srcFreeImageBitmap.Width;
            int height = srcFreeImageBitmap.Height;
            destWidth = GetNearestPowerTwoSize(width);
            destHeight = GetNearestPowerTwoSize(height);
            // Math.Max keeps each side at least 1 after dividing by scaleDown.
            destWidth = Math.Max(1, destWidth / scaleDown);
            destHeight = Math.Max(1, destHeight / scaleDown);
            int largerSide = Math.Max(destWidth, destHeight);
            int divCount = 1;
            // Halves both sides until the larger fits maxSize, then raises each to minSize, which
            // can change the ratio of small levels.
            for (; largerSide > maxSize; largerSide = largerSide / 2)
            {
                divCount *= 2;
            }
            destWidth = destWidth / divCount;
            destHeight = destHeight / divCount;
            destWidth = Math.Max(minSize, destWidth);
            destHeight = Math.Max(minSize, destHeight);
        }

        /// <summary>/// must call FreeImageBitmap.Dispose() /// </summary>
        private static FreeImageBitmap CreateNewScaleDownPowerTwodTexture(FreeImageBitmap srcFreeImageBitmap, int scaleDown, int maxSize, int minSize)
        {
            if (null == srcFreeImageBitmap)
            {
                return null;
            }
            if (scaleDown < 1)
            {
                scaleDown = 1;
            }
            int w, h;
            CalcScaleDownSizeKeepRatio(srcFreeImageBitmap, scaleDown, maxSize, minSize, out w, out h);
            // A clone is returned even at unchanged size, so source and result can be disposed
            // independently.
            FreeImageBitmap result = new FreeImageBitmap(srcFreeImageBitmap);
            if (w != srcFreeImageBitmap.Width || h != srcFreeImageBitmap.Height)
            {
                result.Rescale(w, h, FREE_IMAGE_FILTER.FILTER_BICUBIC);
            }
            return result;
        }

        public static bool CreateLod(bool isPng, FreeImageBitmap fatherFreeImageBitmap,
            out byte[] textureLod0, out byte[] textureLod1, out byte[] textureLod2, out byte[] textureLod3,
            int maxLod0Size = 512)
        {
            int minLodSize = 4;
            textureLod3 = null;
            // All four outputs start null so every early return leaves them assigned.
            textureLod0 = textureLod1 = textureLod2 = textureLod3;
            if (null == fatherFreeImageBitmap)
            {
                return false;
            }
            FreeImageBitmap newFreeImageBitmap = null;
            // Traced for a 1000x600 source with the default 512: it rounds to 1024x512 and one
            // halving gives lod0 at 512x256.
            newFreeImageBitmap = CreateNewScaleDownPowerTwodTexture(fatherFreeImageBitmap, 1,
                maxLod0Size, minLodSize);//增加lod0
            textureLod0 = SaveToBytes(newFreeImageBitmap, isPng);
            // The bitmap passed in is disposed here, so callers must not use it after CreateLod
            // returns.
            FreeFreeImageBitmap(fatherFreeImageBitmap);
            fatherFreeImageBitmap = newFreeImageBitmap;
            // Returns false with lod1 to lod3 still null when lod0 could not be created.
            if (null == fatherFreeImageBitmap)
            {
                return false;
            }
            // lod1 divides by 4 and caps the larger side at 64: 512x256 becomes 128x64, then
            // 64x32.
            newFreeImageBitmap = CreateNewScaleDownPowerTwodTexture(fatherFreeImageBitmap, 4,
                64, minLodSize);
            textureLod1 = SaveToBytes(newFreeImageBitmap, isPng);
            FreeFreeImageBitmap(fatherFreeImageBitmap);
            fatherFreeImageBitmap = newFreeImageBitmap;
            // lod2: 64x32 / 4 = 16x8, within 16. lod3 below: 16x8 / 4 = 4x2, height raised to the
            // minimum of 4, giving 4x4.
            newFreeImageBitmap = CreateNewScaleDownPowerTwodTexture(fatherFreeImageBitmap, 4,
                16, minLodSize);
            textureLod2 = SaveToBytes(newFreeImageBitmap, isPng);
            FreeFreeImageBitmap(fatherFreeImageBitmap);
            fatherFreeImageBitmap = newFreeImageBitmap;
            newFreeImageBitmap = CreateNewScaleDownPowerTwodTexture(fatherFreeImageBitmap, 4,
                minLodSize, minLodSize);
            textureLod3 = SaveToBytes(newFreeImageBitmap, isPng);
            FreeFreeImageBitmap(fatherFreeImageBitmap);
            FreeFreeImageBitmap(newFreeImageBitmap);
            return true;
        }

        public static void GetLodImageItems(byte[] imageData, string itemName, out List<string> itemNames, out List<byte[]> itemDatas, string ext, int maxLod0Size = 512)
        {
            System.Drawing.Color representColor;
            GetLodImageItemsInner(imageData, itemName, out itemNames, out itemDatas, ext, out representColor, maxLod0Size);
        }

        public static void GetLodImageItems(byte[] imageData, string itemName, out List<string> itemNames, out List<byte[]> itemDatas, string ext, out System.Drawing.Color representColor, int maxLod0Size = 512)
        {
            GetLodImageItemsInner(imageData, itemName, out itemNames, out itemDatas, ext, out representColor, maxLod0Size);
        }

        private static void GetLodImageItemsInner(byte[] imageData, string itemName, out List<string> itemNames, out List<byte[]> itemDatas, string ext, out System.Drawing.Color representColor, int maxLod0Size = 512)
        {
            itemNames = new List<string>();
            itemDatas = new List<byte[]>();


            byte[] jpgData1, jpgData2, jpgData3, jpgData4;
            bool isTransparent = false;
            FreeImageBitmap fb = null;
            // ".png" and any extension containing .tga or .tif go through the transparency check;
            // other formats are decoded directly and treated as opaque, so their levels are JPEG.
            if (".png" == ext)
            {
                fb = PngHelper.ConvertPngToJpegIfNotTransparent(imageData, ext, out isTransparent);
            }
            else if (TextureGlobal.CanConvertToPng(ext))
            {
                fb = PngHelper.ConvertPngToJpegIfNotTransparent(imageData, ext, out isTransparent);
            }
            else
            {
                fb = TextureHelper.OpenImage(imageData);
            }
            // A null bitmap makes CreateLod return false with every level null; the four names
            // with null data are still added below.
            TextureLod.CreateLod(isTransparent, fb, out jpgData1, out jpgData2, out jpgData3, out jpgData4, maxLod0Size);

            // Names keep the input extension whatever encoding was used; item "wall" with ".tga"
            // gives wall.tga, wall_lod_1.tga, wall_lod_2.tga and wall_lod_3.tga.
            itemNames.Add(itemName + ext);//这是生成高清贴图
            itemDatas.Add(jpgData1);
            itemNames.Add(itemName + "_lod_1" + ext);
            itemDatas.Add(jpgData2);
            itemNames.Add(itemName + "_lod_2" + ext);
            itemDatas.Add(jpgData3);
            itemNames.Add(itemName + "_lod_3" + ext);
            itemDatas.Add(jpgData4);
            if (isTransparent)
            {
                representColor = System.Drawing.Color.Transparent;
            }
            else
            {
                // The smallest level is decoded again and rescaled to one pixel, whose color with
                // alpha forced to 255 stands for the whole texture.
                FreeImageBitmap fbSmall = TextureHelper.OpenImage(jpgData4);
                if (null != fbSmall)
                {
                    fbSmall.Rescale(1, 1, FREE_IMAGE_FILTER.FILTER_BICUBIC);
                    representColor = fbSmall.GetPixel(0, 0);
                    representColor = Color.FromArgb(255, representColor);
                }
                else
                {
                    representColor = System.Drawing.Color.Transparent;
                }
            }
        }
    }
}
