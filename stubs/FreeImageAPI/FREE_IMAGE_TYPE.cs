// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

namespace FreeImageAPI
{
    /// <summary>
    /// Image data types, values as in FreeImage.h.
    /// </summary>
    public enum FREE_IMAGE_TYPE
    {
        /// <summary>standard image: 1-, 4-, 8-, 16-, 24-, 32-bit</summary>
        FIT_BITMAP = 1,
    }
}
