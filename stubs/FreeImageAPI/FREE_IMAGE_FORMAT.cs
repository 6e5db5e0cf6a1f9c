// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

namespace FreeImageAPI
{
    /// <summary>
    /// Image file formats, values as in FreeImage.h.
    /// </summary>
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_JPEG = 2,
        FIF_PNG = 13,
    }
}
