// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>
    /// FreeImage's RGBQUAD: blue, green, red, reserved (alpha) on little-endian machines.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RGBQUAD
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }
}
