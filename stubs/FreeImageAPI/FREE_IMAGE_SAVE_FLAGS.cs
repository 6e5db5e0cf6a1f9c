// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

using System;

namespace FreeImageAPI
{
    /// <summary>
    /// Flags handed to the plugin's save function, values as in FreeImage.h.
    /// </summary>
    [Flags]
    public enum FREE_IMAGE_SAVE_FLAGS
    {
        /// <summary>ZLib level 9</summary>
        PNG_Z_BEST_COMPRESSION = 0x0009,
        /// <summary>good quality (75:1)</summary>
        JPEG_QUALITYGOOD = 0x0100,
        /// <summary>normal quality (50:1)</summary>
        JPEG_QUALITYNORMAL = 0x0200,
    }
}
