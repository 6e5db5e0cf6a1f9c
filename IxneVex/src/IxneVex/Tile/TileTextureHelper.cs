/*
 * Prepares tile textures with FreeImage and System.Drawing. It opens and shrinks image bytes,
 * fills near-black gaps by smearing neighbouring bright pixels, converts between images and
 * uint[x, y] ARGB pixel grids, and writes grids back out as JPEG or BMP. FillBlackPixels and
 * ImageToDataArray dispose the FreeImageBitmap they are given, so callers must not use the
 * argument afterwards. Grids written through ToJpgBytesRestrictSize and PixelGridToBmpFile are
 * flipped so grid row 0 lands at the bottom. CompressTexture, ImageToDataArray,
 * ImageBytesToDataArray and ImageFromDataArray catch every exception and return null instead.
 */
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Texture;
using FreeImageAPI;
using System;

namespace IxneVex.Tile
{
    class TileTextureHelper
    {
        /// <summary>
        /// 压缩图片，大小不大于 512*512
        /// fillBlackBackground-空亮度区域用最靠近的像素补黑
        /// </summary>
        /// <param name="jpgBytes"></param>
        /// <param name="maxSize">默认512，像素最大尺寸——临时加的参数，便于兼容原有代码</param>
        /// <returns></returns>
        public static byte[] CompressTexture(byte[] jpgBytes, bool fillBlackBackground, int maxSize = 512)
        {
            // Returns null both when the bytes cannot be opened and when any step throws; the
            // exception itself is discarded.
            byte[] bytes = null;
            try
            {
                FreeImageBitmap srcImage = TextureHelper.OpenImage(jpgBytes);
                if (srcImage != null)
                {
                    // 压缩到 512
                    TextureHelper.VerifyMinSizeTextureInPlace(srcImage, maxSize);
                    if (fillBlackBackground)
                    {
                        // 填补背景空白
                        srcImage = FillBlackPixels(srcImage);
                    }
                    // 以 JPG 格式输出
                    bytes = TextureHelper.ToJpegBytes(srcImage, FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYGOOD);
                    srcImage.Dispose();
                    return bytes;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Takes ownership of srcImage and disposes it; the caller receives a new bitmap. A pixel
        /// counts as empty when its red, green and blue bytes are all below 0x20, because the mask
        /// keeps only their top three bits and ignores alpha. Example row [empty, A, empty, empty,
        /// B, empty]: the forward pass gives [empty, A, A, A, B, B], the backward pass fills the
        /// leading gap with A, and the column pass copies downward into rows that had no bright
        /// pixel. Fully empty rows above a column's first bright pixel stay empty.
        /// </summary>
        public static unsafe FreeImageBitmap FillBlackPixels(FreeImageBitmap srcImage)
        {
            /* 分三步完成
             * 1 逐行正向寻找亮度区，空白像素用前一个亮度像素补齐
             * 2 逐行反向寻找亮度区，空白像素用前一个亮度像素补齐
             * 3 逐列纵向寻找亮度区，空白像素用上方亮度像素补齐
             */

            var bounds = new System.Drawing.Rectangle(0, 0, srcImage.Width, srcImage.Height);
            var bmp = srcImage.ToBitmap();   // ToBitmap 内部复制了一份出来，要手工释放原来的对象
            srcImage.Dispose();

            // Locking at 32 bits per pixel makes every pixel exactly one uint, which the pointer
            // stepping below relies on.
            var bitmapData = bmp.LockBits(bounds, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            FreeImageBitmap outBmp;

            uint AlphaMask = 0x00e0e0e0;

            uint pixel = 0;
            uint preBrightPixel = 0;
            uint* pCur;
            bool bHasBrightPixel = false;
            int widthBmp = bmp.Width, heightBmp = bmp.Height;

            // 横向寻找非纯黑像素，填充水平边缘的空像素，避免侧面拉伸
            byte* pLine = (byte*)bitmapData.Scan0;
            for (int i = 0; i < heightBmp; i++)
            {
                pCur = (uint*)pLine;
                // Resetting the flag per row keeps a bright pixel from one row from filling the
                // start of the next; preBrightPixel is only read once the flag is set again.
                bHasBrightPixel = false;
                for (int j = 0; j < widthBmp; j++)
                {
                    pixel = *pCur;
                    if ((pixel & AlphaMask) == 0)
                    {
                        if (bHasBrightPixel)
                            *pCur = preBrightPixel;
                    }
                    else
                    {
                        preBrightPixel = pixel;
                        bHasBrightPixel = true;
                    }
                    pCur++;
                }
                pLine += bitmapData.Stride;
            }

            // 横向反向寻找

            pLine = (byte*)bitmapData.Scan0;
            for (int i = 0; i < heightBmp; i++)
            {
                pCur = (uint*)pLine;
                bHasBrightPixel = false;

                bHasBrightPixel = false;
                // Walks right to left so empty pixels before a row's first bright pixel take that
                // first bright value; in rows with any bright pixel these leading pixels are the
                // only ones still empty after the forward pass.
                for (int j = widthBmp - 1; j >= 0; j--)
                {
                    pixel = pCur[j];
                    if ((pixel & AlphaMask) == 0)
                    {
                        if (bHasBrightPixel)
                            pCur[j] = preBrightPixel;
                    }
                    else
                    {
                        preBrightPixel = pixel;
                        bHasBrightPixel = true;
                    }
                }
                pLine += bitmapData.Stride;
            }

            // 逐列纵向寻找，用上方亮度像素填补

            for (int j = 0; j < widthBmp; j++)
            {
                // Starts at column j of the first row, four bytes per pixel, and steps down by
                // Stride, so each column is filled from the nearest bright pixel above it.
                pLine = ((byte*)bitmapData.Scan0) + 4 * j;
                pCur = (uint*)pLine;
                bHasBrightPixel = false;
                for (int i = 0; i < heightBmp; i++)
                {
                    pixel = *pCur;
                    if ((pixel & AlphaMask) == 0)
                    {
                        if (bHasBrightPixel)
                            *pCur = preBrightPixel;
                    }
                    else
                    {
                        preBrightPixel = pixel;
                        bHasBrightPixel = true;
                    }
                    pLine += bitmapData.Stride;
                    pCur = (uint*)pLine;
                }
            }

            // The bitmap must be unlocked before the FreeImageBitmap is built from it; the
            // System.Drawing bitmap is then disposed and only the new object is returned.
            bmp.UnlockBits(bitmapData);

            outBmp = new FreeImageBitmap(bmp);
            bmp.Dispose();

            return outBmp;
        }

        /// <summary>
        /// Runs FillBlackPixels on a fixed input file and writes the result as a JPEG file.
        /// </summary>
        public static void Test()
        {
            var img = TileTextureHelper.FillBlackPixels(TextureHelper.OpenImage(@"D:\Temp\bmp\src.jpg"));
            var bytes = TextureHelper.ToJpegBytes(img, FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYGOOD);
            StorageHelper.WriteFileData(@"D:\Temp\bmp\result.jpg", bytes);
            img.Dispose();
        }

        /// <summary>
        /// Copies pixels into an array indexed [x, y], with y = 0 as the first scan line, and
        /// disposes srcImage. Any failure, including a null image, returns null.
        /// </summary>
        public static unsafe uint[,] ImageToDataArray(FreeImageBitmap srcImage)
        {
            try
            {
                int w = srcImage.Width, h = srcImage.Height;

                var rect = new System.Drawing.Rectangle(0, 0, w, h);
                uint[,] dataArray = new uint[w, h];

                var bmp = srcImage.ToBitmap();
                srcImage.Dispose();
                var bitmapData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                var pLine = (byte*)bitmapData.Scan0;
                for (int j = 0; j < h; j++)
                {
                    var p = (uint*)pLine;
                    for (int i = 0; i < w; i++)
                    {
                        dataArray[i, j] = *p;
                        p++;
                    }
                    pLine += bitmapData.Stride;
                }
                bmp.UnlockBits(bitmapData);
                bmp.Dispose();
                return dataArray;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 将 图片字节数据  转换成  像素数组
        /// 与 ImageFromDataArray 对应
        /// </summary>
        /// <param name="imageBytes"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="fillBackgroundBlack"></param>
        /// <returns></returns>
        public static uint[,] ImageBytesToDataArray(byte[] imageBytes, uint width, uint height, bool fillBackgroundBlack)
        {
            try
            {
                // Optionally fills dark gaps, rescales bilinearly to exactly width by height, then
                // converts; the image is disposed inside ImageToDataArray. Unreadable bytes or any
                // exception give null.
                var srcImg = TextureHelper.OpenImage(imageBytes);
                if (srcImg != null)
                {
                    if (fillBackgroundBlack)
                    {
                        // 深度图不必补空白
                        srcImg = FillBlackPixels(srcImg);
                    }

                    // 调整图片尺寸
                    if (srcImg.Width != width || srcImg.Height != height)
                    {
                        srcImg.Rescale(new System.Drawing.Size((int)width, (int)height), FREE_IMAGE_FILTER.FILTER_BILINEAR);
                    }
                    return TileTextureHelper.ImageToDataArray(srcImg);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        // M 行 n 列，生成一个 n 宽 m 高的图片，高度越大表示对应的数组行数越大
        // 图片的 Y 轴 翻转 与 陆地模型一致
        public static unsafe FreeImageBitmap ImageFromDataArray(uint[,] pixelGrid, bool flipY)
        {
            try
            {
                // The first grid dimension is the width and the second the height, so the grid is
                // read as [x, y].
                int w = pixelGrid.GetLength(0), h = pixelGrid.GetLength(1);
                var bmp = new System.Drawing.Bitmap(w, h);
                var rect = new System.Drawing.Rectangle(0, 0, w, h);
                var bitmapData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                FreeImageBitmap outBmp;
                var pLine = (byte*)bitmapData.Scan0;
                // With flipY, bitmap row j takes grid row h - 1 - j: for h = 4 the top row shows
                // grid y = 3 and the bottom row grid y = 0, so y grows upward in the picture.
                if (flipY)
                {
                    // 矩形图片，正下方是起点（0,0）
                    for (int j = 0; j < h; j++)
                    {
                        // BMP 图片第一行为图片顶部 
                        var p = (uint*)pLine;
                        for (int i = 0; i < w; i++)
                        {
                            p[i] = pixelGrid[i, h - 1 - j];
                        }
                        pLine += bitmapData.Stride;
                    }
                }
                else
                {
                    for (int j = 0; j < h; j++)
                    {
                        var p = (uint*)pLine;
                        for (int i = 0; i < w; i++)
                        {
                            p[i] = pixelGrid[i, j];
                        }
                        pLine += bitmapData.Stride;
                    }
                }
                bmp.UnlockBits(bitmapData);

                outBmp = new FreeImageBitmap(bmp);
                bmp.Dispose();
                return outBmp;
            }
            catch { }
            // Reached only after an exception was swallowed, so callers get null.
            return null;
        }

        public static byte[] ToJpgBytesRestrictSize(uint[,] pixelGrid, int maxSize, FREE_IMAGE_SAVE_FLAGS flags = FREE_IMAGE_SAVE_FLAGS.JPEG_QUALITYGOOD)
        {
            // The grid is always flipped here, so row y = 0 ends up at the bottom of the JPEG; the
            // temporary image is disposed after encoding.
            var srcImage = TileTextureHelper.ImageFromDataArray(pixelGrid, true);
            TextureHelper.VerifyMinSizeTextureInPlace(srcImage, maxSize);
            var jpgBytes = TextureHelper.ToJpegBytes(srcImage, flags);
            srcImage.Dispose();
            return jpgBytes;
        }

        public static void HeightGridToBmpFile(float[,] resultGrid, string fileName)
        {
            int wGrid = resultGrid.GetLength(0), hGrid = resultGrid.GetLength(1);
            // The range covers only positive heights; zero and negative cells are treated as no
            // data and left as zero pixels.
            float minDepth = float.MaxValue, maxDepth = float.MinValue;
            for (int i = 0; i < hGrid; i++)
            {
                for (int j = 0; j < wGrid; j++)
                {
                    float depth = resultGrid[j, i];
                    if (depth > 0)
                    {
                        if (depth < minDepth) minDepth = depth;
                        if (depth > maxDepth) maxDepth = depth;
                    }
                }
            }
            uint[,] pixelGrid = new uint[wGrid, hGrid];
            for (int i = 0; i < hGrid; i++)
            {
                for (int j = 0; j < wGrid; j++)
                {
                    float depth = resultGrid[j, i];
                    if (depth > 0)
                    {
                        // 确保非纯黑
                        byte C = (byte)(byte.MaxValue / 2 + (byte)((byte.MaxValue / 2 + 1f) * (depth - minDepth) / (maxDepth - minDepth)));
                        // Alpha is 0xFF and C sits in bits 16 to 23, the red byte of a 32-bit ARGB
                        // pixel; green and blue stay zero.
                        uint cur = ((uint)0xff << 24) + ((uint)C << 16);
                        pixelGrid[j, i] = cur;
                    }
                }
            }
            TileTextureHelper.PixelGridToBmpFile(pixelGrid, fileName);
        }

        /// <summary>
        /// Writes the grid as BMP bytes, flipped so y = 0 is the bottom row, disposing the image
        /// before the file write.
        /// </summary>
        public static void PixelGridToBmpFile(uint[,] pixelGrid, string fileName)
        {
            var bmpImage = TileTextureHelper.ImageFromDataArray(pixelGrid, true);
            var bytes = TextureHelper.ToBmpBytes(bmpImage);
            bmpImage.Dispose();
            StorageHelper.WriteFileData(fileName, bytes);
        }
    }
}
