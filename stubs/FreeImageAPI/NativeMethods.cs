// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

using System;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>
    /// The C functions of FreeImage.h the stand-in calls. Debian's libfreeimage3 exports them
    /// undecorated and cdecl; BOOL is a 4-byte int, which is the default bool marshalling.
    /// </summary>
    internal static class NativeMethods
    {
        // Mono hands the name to dlopen as it is; the soname is installed with libfreeimage3
        // (the bare libfreeimage.so link only comes with libfreeimage-dev).
        private const string FreeImageLibrary = "libfreeimage.so.3";

        // FreeImage.h, little-endian: bytes in memory are B, G, R(, A), the same as GDI+.
        public const uint FI_RGBA_RED_MASK = 0x00FF0000;
        public const uint FI_RGBA_GREEN_MASK = 0x0000FF00;
        public const uint FI_RGBA_BLUE_MASK = 0x000000FF;

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_Allocate(int width, int height, int bpp, uint red_mask, uint green_mask, uint blue_mask);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_Clone(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeImage_Unload(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_Save(FREE_IMAGE_FORMAT fif, IntPtr dib, [MarshalAs(UnmanagedType.LPStr)] string filename, int flags);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern FREE_IMAGE_FORMAT FreeImage_GetFIFFromFilename([MarshalAs(UnmanagedType.LPStr)] string filename);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_OpenMemory(IntPtr data, uint size_in_bytes);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeImage_CloseMemory(IntPtr stream);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern FREE_IMAGE_FORMAT FreeImage_GetFileTypeFromMemory(IntPtr stream, int size);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_LoadFromMemory(FREE_IMAGE_FORMAT fif, IntPtr stream, int flags);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_SaveToMemory(FREE_IMAGE_FORMAT fif, IntPtr dib, IntPtr stream, int flags);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_AcquireMemory(IntPtr stream, out IntPtr data, out uint size_in_bytes);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern FREE_IMAGE_TYPE FreeImage_GetImageType(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FreeImage_GetBPP(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FreeImage_GetWidth(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FreeImage_GetHeight(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_GetPalette(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_IsTransparent(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_GetPixelIndex(IntPtr dib, uint x, uint y, out byte value);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_GetPixelColor(IntPtr dib, uint x, uint y, out RGBQUAD value);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_SetPixelColor(IntPtr dib, uint x, uint y, ref RGBQUAD value);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_ConvertTo24Bits(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_ConvertTo32Bits(IntPtr dib);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_ConvertFromRawBits(IntPtr bits, int width, int height, int pitch, uint bpp,
            uint red_mask, uint green_mask, uint blue_mask, bool topdown);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeImage_ConvertToRawBits(IntPtr bits, IntPtr dib, int pitch, uint bpp,
            uint red_mask, uint green_mask, uint blue_mask, bool topdown);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_ConvertToType(IntPtr src, FREE_IMAGE_TYPE dst_type, bool scale_linear);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_Rotate(IntPtr dib, double angle, IntPtr bkcolor);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FreeImage_Rescale(IntPtr dib, int dst_width, int dst_height, FREE_IMAGE_FILTER filter);

        [DllImport(FreeImageLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FreeImage_Paste(IntPtr dst, IntPtr src, int left, int top, int alpha);
    }
}
