// Stand-in for the FreeImage.NET wrapper (FreeImageAPI): hands on to the native FreeImage library (Debian libfreeimage3).

namespace FreeImageAPI
{
    /// <summary>
    /// Rescale filters, values as in FreeImage.h.
    /// </summary>
    public enum FREE_IMAGE_FILTER
    {
        FILTER_BICUBIC = 1,
        FILTER_BILINEAR = 2,
    }
}
