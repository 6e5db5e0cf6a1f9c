/*
 * Wraps a WPF WriteableBitmap, adding a lazily filled array with one int per pixel and an optional
 * RenderTargetBitmap for drawing visuals. The byte-array and BitmapSource factories copy pixels
 * into a fresh 96 DPI bitmap. Render and RenderVisual draw onto the render target, and
 * CommitRender replaces the bitmap with that output. When no render is pending, CommitRender
 * instead writes the Pixels array back into the bitmap. Edits to Pixels stay in the array until
 * CommitRender or CommitPixelUpdate is called.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.Kernel
{
    public class WriteableBitmapEx
    {
        private WriteableBitmap _bitmap;
        /// <summary>
        /// Row-major copy of the bitmap, one int per pixel at index row*PixelWidth+col; it stays
        /// null until Pixels is first read.
        /// </summary>
        private int[] _pixels;
        /// <summary>
        /// Non-null only between a Render or RenderVisual call and the next CommitRender.
        /// </summary>
        private RenderTargetBitmap _renderTargetBitmap;

        #region Constructors

        #region CreateFromXXX

        private WriteableBitmapEx() { }

        public static WriteableBitmapEx CreateFromBitmap(BitmapSource source)
        {
            WriteableBitmapEx wex = new WriteableBitmapEx();
            // The copy is normalized to 96 DPI and converted to Pbgra32 unless it already has 32
            // bits per pixel.
            wex._bitmap = CloneWpfResolutionBitmap(new WriteableBitmap( source));
            return wex;
        }

        public static WriteableBitmapEx CreateFromBytes(byte[] rawData)
        {
            // A null stream from StorageHelper.ByteToStream yields null; decode errors in
            // SetSource are not caught here.
            Stream ms = StorageHelper.ByteToStream(rawData);
            if (ms != null)
            {
                WriteableBitmapEx wex = new WriteableBitmapEx();
                wex.SetSource(ms);
                return wex;
            }
            return null;
        }

        public static WriteableBitmapEx CreateFromUrl(string url,WriteableBitmapExCallback callback=null)
        {
            try
            {
                url = ParseImageUrl(url);
                BitmapImage bmpImage = new BitmapImage(new Uri(url, UriKind.RelativeOrAbsolute));
                bmpImage.CreateOptions = BitmapCreateOptions.None;
                WriteableBitmapEx wex = new WriteableBitmapEx();
                // 32-bit images are used as they are, and other formats are converted to Pbgra32
                // because the pixel code reads one int per pixel. This path keeps the image's own
                // DPI rather than forcing 96.
                wex._bitmap = new WriteableBitmap(bmpImage.Format.BitsPerPixel == 32 ? (BitmapSource)bmpImage : new FormatConvertedBitmap(bmpImage, PixelFormats.Pbgra32, null, 0));
                if (callback != null)
                {
                    // The callback runs synchronously, before the bitmap is returned.
                    callback(wex);
                }
                return wex;
            }
            catch (Exception)
            {
                
                // Any exception while building the URI or the bitmap is reported only as a null
                // result.
                return null;
            }
        }

        public static WriteableBitmapEx CreateFromUi(UIElement ui)
        {
            try
            {
                if (ui == null)
                {
                    return null;
                }
                Size size = ui.RenderSize;
                // RenderSize is truncated to whole pixels, so 100.7 x 50.2 becomes 100 x 50. The
                // element is drawn as currently laid out, and any exception yields null.
                WriteableBitmapEx wex = new WriteableBitmapEx((int)size.Width, (int)size.Height);
                wex.RenderVisual(ui);
                wex.CommitRender();
                return wex;
            }
            catch
            {
                return null;
            }  
        }

        private static string ParseImageUrl(string url)
        {
            string prefix = "pack://application:,,,";
            if (url.ToLower().IndexOf(";component/") > 0)
            {
                return prefix + url;
            }
            return url;
        }

        public WriteableBitmapEx(int pixelWidth, int pixelHeight)
        {
            // Blank Pbgra32 bitmap at 96 DPI, the format the pixel code expects.
            _bitmap = new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
        }
        #endregion
        #endregion

        #region Properties
        public int PixelHeight { get { return _bitmap == null ? 0 : _bitmap.PixelHeight; } }
        public int PixelWidth { get { return _bitmap == null ? 0 : _bitmap.PixelWidth; } }

        public BitmapSource ImageSource
        {
            get
            {
                // While a render is pending, the render target is returned, so drawn content is
                // visible before CommitRender.
                if (_renderTargetBitmap != null)
                {
                    return _renderTargetBitmap;
                }
                return _bitmap;
            }
        }

        #endregion

        #region Set/Wash
        public void SetSource(Stream streamSource)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = streamSource;
            bmp.EndInit();
            // The decoded pixels are copied into a fresh 96 DPI bitmap.
            _bitmap = CloneWpfResolutionBitmap(new WriteableBitmap(bmp));
        }
        public bool IsReady()
        {
            return true;
        }
        private static WriteableBitmap CloneWpfResolutionBitmap(WriteableBitmap srcBitmap)
        {
            if (srcBitmap == null)
            {
                return null;
            }
            // Formats that are not 32 bits per pixel are converted to Pbgra32; 32-bit formats keep
            // their own, so Bgra32 stays Bgra32.
            BitmapSource bmp = srcBitmap.Format.BitsPerPixel == 32 ? (BitmapSource)srcBitmap : new FormatConvertedBitmap(srcBitmap, PixelFormats.Pbgra32, null, 0);
            // Same pixel size at 96 DPI, where one device-independent unit equals one pixel.
            WriteableBitmap newBitmap = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight, 96, 96, bmp.Format, bmp.Palette);
            CopyBitmap(bmp, newBitmap);
            return newBitmap;

        }
        private static void CopyBitmap(BitmapSource source, WriteableBitmap dest)
        {
            // Does nothing, and reports no error, unless dest matches source in width, height and
            // format.
            if (dest == null || dest.PixelWidth != source.PixelWidth || dest.PixelHeight != source.PixelHeight || dest.Format != source.Format)
            {
                return;
            }
            // The same stride is used for CopyPixels and WritePixels, so each row is written back
            // where it was read.
            int stride = source.PixelWidth * (source.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            dest.WritePixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), pixels, stride, 0);
        }
        #endregion

        #region Pixels

        public int[] Pixels
        {
            get
            {
                // Commits a pending render first, which also reloads _pixels, so reads include
                // drawn content.
                if (_renderTargetBitmap != null)
                {
                    CommitRender();
                }
                if (_pixels == null)
                {
                    // Filled once and then cached; CommitRender and CopyTo are what replace or
                    // reset it.
                    _pixels = BitmapToPixels();
                }
                return _pixels;
            }
        }

        unsafe private int[] BitmapToPixels()
        {
            if (_bitmap == null)
            {
                return null;
            }
            int pixelWidth = _bitmap.PixelWidth;
            int pixelHeight = _bitmap.PixelHeight;
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                return null;
            }
            int[] pixels = new int[pixelWidth * pixelHeight];
            // Lock keeps the back buffer pointer valid. Rows are addressed through
            // BackBufferStride because it can exceed PixelWidth * 4.
            _bitmap.Lock();
            int k = 0;
            int stride = _bitmap.BackBufferStride;
            for (int row = 0; row < pixelHeight; row++)
            {
                int* pRow = (int*)((byte*)_bitmap.BackBuffer.ToPointer() + row * stride);
                for (int col = 0; col < pixelWidth; col++, k++)
                {
                    // Each 32-bit pixel becomes one int, and k runs row-major: with width 3, row 1
                    // and column 2 give k = 5.
                    pixels[k] = pRow[col];
                }
            }
            _bitmap.Unlock();
            return pixels;
        }

        unsafe  private void PixelsToBitmap()
        {
            if (_bitmap == null || _pixels == null)
            {
                return;
            }
            int pixelWidth = _bitmap.PixelWidth;
            int pixelHeight = _bitmap.PixelHeight;
            if (pixelWidth <= 0 || pixelHeight <= 0)
            {
                return;
            }
            _bitmap.Lock();
            int k = 0;
            int stride = _bitmap.BackBufferStride;
            for (int row = 0; row < pixelHeight; row++)
            {
                int* pRow = (int*)((byte*)_bitmap.BackBuffer.ToPointer() + row * stride);
                for (int col = 0; col < pixelWidth; col++, k++)
                {
                    pRow[col] = _pixels[k];
                }
            }
            // AddDirtyRect must be called while the bitmap is locked; it marks the whole image as
            // changed so WPF shows the new pixels after Unlock.
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, pixelWidth, pixelHeight));
            _bitmap.Unlock();
        }

        private void CheckRenderTarget()
        {
            if (_renderTargetBitmap == null)
            {
                // Created lazily with the bitmap's size and DPI. Repeated renders draw onto this
                // same target until CommitRender, and it starts empty rather than holding the
                // bitmap's current pixels.
                _renderTargetBitmap = new RenderTargetBitmap(_bitmap.PixelWidth, _bitmap.PixelHeight, _bitmap.DpiX, _bitmap.DpiY, PixelFormats.Pbgra32);
            }
        }

        #endregion

        public void Render(UIElement element, Transform transform)
        {
            CheckRenderTarget();
            Rect rect=new Rect();
            // Image elements are arranged at their source's pixel size and other elements at the
            // bitmap's size. A non-identity transform resizes and moves this layout box through
            // TransformBounds, so scale 2 on 100x50 arranges the element at 200x100.
            if (element is Image)
            {
                BitmapSource wb=(BitmapSource)(element as Image).Source;
                if(wb==null)
                {
                    // An Image without a source draws nothing, although the render target has
                    // already been created by this point.
                    return ;
                }
                 rect=new Rect(0,0,wb.PixelWidth,wb.PixelHeight);
            }
            else
            {
                 rect = new Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight);
            }
            if (transform != null && (!transform.Equals(Transform.Identity)))
            {
                rect = transform.TransformBounds(rect);
            }
            element.Arrange(rect);
            _renderTargetBitmap.Render(element);
        }
        public void RenderVisual(Visual vis)
        {
            CheckRenderTarget();
            _renderTargetBitmap.Render(vis);
        }

        public void Clear()
        {
            // Reading Pixels commits any pending render first. Zero is transparent in Pbgra32, and
            // CommitRender then writes the zeros to the bitmap.
            Array.Clear(Pixels, 0, Pixels.Length);
            CommitRender();
        }

        public void CommitRender()
        {
            if (_renderTargetBitmap != null)
            { 
                // The rendered output replaces the previous bitmap rather than blending with it,
                // and _pixels is reloaded from the new bitmap.
                _bitmap = new WriteableBitmap(_renderTargetBitmap);
                _pixels = BitmapToPixels();
                _renderTargetBitmap = null;
            }
            else
            {
                // With no render pending, writes the edited Pixels array back; nothing happens if
                // _pixels has never been read.
                PixelsToBitmap();
            }
        }

        public void CopyTo(WriteableBitmapEx destBitmap)
        {
            if (destBitmap == null)
            {
                return;
            }
            // Copies only when both bitmaps share size and format. The destination's cached pixels
            // are dropped so its next Pixels read reloads them.
            CopyBitmap(_bitmap, destBitmap._bitmap);
            destBitmap._pixels = null;
        }

        public void CopyToRect(int srcX,int srcY, WriteableBitmapEx destBitmap, Rect destRect)
        {
            if (destBitmap == null || destBitmap.Pixels == null)
            {
                return;
            }
            try
            {
                // destRect supplies only the target offset, truncated to int; the copied block is
                // as wide and tall as destBitmap itself. With source width 10, srcX 2 and srcY 3,
                // row k = 0 starts at source index 32.
                int rectTop = (int)destRect.Top;
                int rectLeft = (int)destRect.Left;
                int blitWidth = destBitmap.PixelWidth;
                int blitHeight = destBitmap.PixelHeight;
                int[] srcPixels = Pixels;
                int[] destPixels = destBitmap.Pixels;
                for (int k = 0; k < blitHeight; k++)
                {
                    int srcPos = PixelWidth * (srcY + k) + srcX;
                    int destPos = blitWidth * (rectTop + k) + rectLeft;
                    // An index out of range makes Array.Copy throw, and the empty catch swallows
                    // it; rows already copied stay in the destination array but are not committed.
                    Array.Copy(srcPixels, srcPos, destPixels, destPos, blitWidth);
                }
                // Writes the destination's edited pixel array back into its bitmap.
                destBitmap.CommitPixelUpdate();
            }
            catch
            {
            }
            
        }

        public void CommitPixelUpdate()
        {
            // Same as CommitRender; call it after editing Pixels to push the changes into the
            // bitmap.
            CommitRender();
        }
    }
    
}
