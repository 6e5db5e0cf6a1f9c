// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>
    /// One FreeImage bitmap (FIBITMAP*). Coordinates are FreeImage's own: GetPixel/SetPixel count
    /// y from the bottom row, Paste counts top from the top row.
    /// </summary>
    public class FreeImageBitmap : IDisposable
    {
        private IntPtr _dib;

        #region 构造

        /// <summary>
        /// Decodes the rest of the stream; the format is taken from the data.
        /// </summary>
        public FreeImageBitmap(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] data = ms.ToArray();
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr mem = NativeMethods.FreeImage_OpenMemory(handle.AddrOfPinnedObject(), (uint)data.Length);
            try
            {
                FREE_IMAGE_FORMAT fif = NativeMethods.FreeImage_GetFileTypeFromMemory(mem, 0);
                if (fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
                {
                    throw new BadImageFormatException("Unknown image format.");
                }
                _dib = NativeMethods.FreeImage_LoadFromMemory(fif, mem, 0);
                if (_dib == IntPtr.Zero)
                {
                    throw new BadImageFormatException("FreeImage could not load the image (" + fif + ").");
                }
            }
            finally
            {
                NativeMethods.FreeImage_CloseMemory(mem);
                handle.Free();
            }
        }

        public FreeImageBitmap(FreeImageBitmap original)
        {
            _dib = NativeMethods.FreeImage_Clone(original._dib);
            if (_dib == IntPtr.Zero)
            {
                throw new Exception("FreeImage_Clone failed.");
            }
        }

        /// <summary>
        /// A rescaled copy (bicubic); the original is left as it is.
        /// </summary>
        public FreeImageBitmap(FreeImageBitmap original, Size newSize)
        {
            _dib = NativeMethods.FreeImage_Rescale(original._dib, newSize.Width, newSize.Height, FREE_IMAGE_FILTER.FILTER_BICUBIC);
            if (_dib == IntPtr.Zero)
            {
                throw new Exception("FreeImage_Rescale failed.");
            }
        }

        /// <summary>
        /// Copies the pixels of a GDI+ bitmap: 24bppRgb stays 24-bit, any other format becomes
        /// 32-bit BGRA.
        /// </summary>
        public FreeImageBitmap(Bitmap bitmap)
        {
            PixelFormat format = bitmap.PixelFormat == PixelFormat.Format24bppRgb ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
            uint bpp = format == PixelFormat.Format24bppRgb ? 24u : 32u;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
            try
            {
                _dib = NativeMethods.FreeImage_ConvertFromRawBits(data.Scan0, data.Width, data.Height, data.Stride, bpp,
                    NativeMethods.FI_RGBA_RED_MASK, NativeMethods.FI_RGBA_GREEN_MASK, NativeMethods.FI_RGBA_BLUE_MASK, true);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            if (_dib == IntPtr.Zero)
            {
                throw new Exception("FreeImage_ConvertFromRawBits failed.");
            }
        }

        /// <summary>
        /// A black 24-bit image.
        /// </summary>
        public FreeImageBitmap(int width, int height)
            : this(width, height, PixelFormat.Format24bppRgb)
        {
        }

        /// <summary>
        /// A zero-filled image: 24-bit black, or 32-bit transparent black for the 32-bit formats.
        /// </summary>
        public FreeImageBitmap(int width, int height, PixelFormat format)
        {
            int bpp = Image.GetPixelFormatSize(format);
            _dib = NativeMethods.FreeImage_Allocate(width, height, bpp,
                NativeMethods.FI_RGBA_RED_MASK, NativeMethods.FI_RGBA_GREEN_MASK, NativeMethods.FI_RGBA_BLUE_MASK);
            if (_dib == IntPtr.Zero)
            {
                throw new Exception("FreeImage_Allocate failed.");
            }
        }

        ~FreeImageBitmap()
        {
            Dispose(false);
        }

        #endregion

        #region 属性

        public int Width
        {
            get { return (int)NativeMethods.FreeImage_GetWidth(_dib); }
        }

        public int Height
        {
            get { return (int)NativeMethods.FreeImage_GetHeight(_dib); }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Converts in place; false when the image already is of that type or the conversion fails.
        /// </summary>
        public bool ConvertType(FREE_IMAGE_TYPE type, bool scaleLinear)
        {
            if (NativeMethods.FreeImage_GetImageType(_dib) == type)
            {
                return false;
            }
            return Replace(NativeMethods.FreeImage_ConvertToType(_dib, type, scaleLinear));
        }

        /// <summary>
        /// An independent GDI+ copy: 24-bit images give Format24bppRgb, 32-bit ones
        /// Format32bppArgb; other depths go through 24 bits (32 when transparent).
        /// </summary>
        public Bitmap ToBitmap()
        {
            IntPtr dib = _dib;
            IntPtr temp = IntPtr.Zero;
            if (NativeMethods.FreeImage_GetImageType(dib) != FREE_IMAGE_TYPE.FIT_BITMAP)
            {
                temp = dib = NativeMethods.FreeImage_ConvertToType(dib, FREE_IMAGE_TYPE.FIT_BITMAP, true);
            }
            uint bpp = NativeMethods.FreeImage_GetBPP(dib);
            if (bpp != 24 && bpp != 32)
            {
                IntPtr converted = NativeMethods.FreeImage_IsTransparent(dib)
                    ? NativeMethods.FreeImage_ConvertTo32Bits(dib)
                    : NativeMethods.FreeImage_ConvertTo24Bits(dib);
                if (temp != IntPtr.Zero)
                {
                    NativeMethods.FreeImage_Unload(temp);
                }
                temp = dib = converted;
                bpp = NativeMethods.FreeImage_GetBPP(dib);
            }
            if (dib == IntPtr.Zero)
            {
                throw new Exception("FreeImage could not convert the image to 24 or 32 bits.");
            }
            try
            {
                int width = (int)NativeMethods.FreeImage_GetWidth(dib);
                int height = (int)NativeMethods.FreeImage_GetHeight(dib);
                PixelFormat format = bpp == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
                Bitmap bitmap = new Bitmap(width, height, format);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
                NativeMethods.FreeImage_ConvertToRawBits(data.Scan0, dib, data.Stride, bpp,
                    NativeMethods.FI_RGBA_RED_MASK, NativeMethods.FI_RGBA_GREEN_MASK, NativeMethods.FI_RGBA_BLUE_MASK, true);
                bitmap.UnlockBits(data);
                return bitmap;
            }
            finally
            {
                if (temp != IntPtr.Zero)
                {
                    NativeMethods.FreeImage_Unload(temp);
                }
            }
        }

        /// <summary>
        /// Encodes the image into the stream; flags go to the format's plugin as they are.
        /// </summary>
        public void Save(Stream stream, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags)
        {
            IntPtr mem = NativeMethods.FreeImage_OpenMemory(IntPtr.Zero, 0);
            try
            {
                if (!NativeMethods.FreeImage_SaveToMemory(format, _dib, mem, (int)flags))
                {
                    throw new Exception("FreeImage could not save the image as " + format + ".");
                }
                IntPtr data;
                uint size;
                NativeMethods.FreeImage_AcquireMemory(mem, out data, out size);
                byte[] bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, (int)size);
                stream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                NativeMethods.FreeImage_CloseMemory(mem);
            }
        }

        /// <summary>
        /// Saves to a file; the format comes from the file name's extension.
        /// </summary>
        public void Save(string fileName)
        {
            // The native library sees the path as it is, so Windows separators are mapped here.
            string path = fileName.Replace('\\', '/');
            FREE_IMAGE_FORMAT format = NativeMethods.FreeImage_GetFIFFromFilename(path);
            if (format == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
            {
                throw new ArgumentException("No image format for the file name " + fileName + ".");
            }
            if (!NativeMethods.FreeImage_Save(format, _dib, path, 0))
            {
                throw new Exception("FreeImage could not save " + fileName + ".");
            }
        }

        public bool Rescale(int width, int height, FREE_IMAGE_FILTER filter)
        {
            return Replace(NativeMethods.FreeImage_Rescale(_dib, width, height, filter));
        }

        public bool Rescale(Size newSize, FREE_IMAGE_FILTER filter)
        {
            return Rescale(newSize.Width, newSize.Height, filter);
        }

        /// <summary>
        /// y counts from the bottom row. A 24-bit pixel comes back with alpha 0.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            RGBQUAD q;
            if (NativeMethods.FreeImage_GetBPP(_dib) <= 8)
            {
                byte index;
                NativeMethods.FreeImage_GetPixelIndex(_dib, (uint)x, (uint)y, out index);
                q = (RGBQUAD)Marshal.PtrToStructure(NativeMethods.FreeImage_GetPalette(_dib) + index * Marshal.SizeOf(typeof(RGBQUAD)), typeof(RGBQUAD));
            }
            else
            {
                NativeMethods.FreeImage_GetPixelColor(_dib, (uint)x, (uint)y, out q);
            }
            return Color.FromArgb(q.rgbReserved, q.rgbRed, q.rgbGreen, q.rgbBlue);
        }

        /// <summary>
        /// y counts from the bottom row (16-, 24- and 32-bit images).
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            RGBQUAD q = new RGBQUAD();
            q.rgbBlue = color.B;
            q.rgbGreen = color.G;
            q.rgbRed = color.R;
            q.rgbReserved = color.A;
            NativeMethods.FreeImage_SetPixelColor(_dib, (uint)x, (uint)y, ref q);
        }

        /// <summary>
        /// Turns in place, clockwise as System.Drawing's RotateFlipType; only the turns without a
        /// flip are done.
        /// </summary>
        public void RotateFlip(RotateFlipType rotateFlipType)
        {
            double angle;
            switch (rotateFlipType)
            {
                case RotateFlipType.RotateNoneFlipNone:
                    return;
                case RotateFlipType.Rotate90FlipNone:
                    angle = -90.0;
                    break;
                case RotateFlipType.Rotate180FlipNone:
                    angle = 180.0;
                    break;
                case RotateFlipType.Rotate270FlipNone:
                    angle = 90.0;
                    break;
                default:
                    throw new NotSupportedException(rotateFlipType.ToString());
            }
            if (!Replace(NativeMethods.FreeImage_Rotate(_dib, angle, IntPtr.Zero)))
            {
                throw new Exception("FreeImage_Rotate failed.");
            }
        }

        /// <summary>
        /// Pastes source with its top-left corner at (left, top), top counted from the top row.
        /// alpha 0..255 blends, above 255 copies.
        /// </summary>
        public bool Paste(FreeImageBitmap source, int left, int top, int alpha)
        {
            return NativeMethods.FreeImage_Paste(_dib, source._dib, left, top, alpha);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the FIBITMAP once; a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_dib != IntPtr.Zero)
            {
                NativeMethods.FreeImage_Unload(_dib);
                _dib = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Puts a new FIBITMAP in place of the current one; false (and no change) when it is NULL.
        /// </summary>
        private bool Replace(IntPtr newDib)
        {
            if (newDib == IntPtr.Zero)
            {
                return false;
            }
            NativeMethods.FreeImage_Unload(_dib);
            _dib = newDib;
            return true;
        }

        #endregion
    }
}
