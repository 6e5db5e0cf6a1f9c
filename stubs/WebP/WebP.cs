// Stand-in for the WebP encoder wrapper class `WebP` that 003 TextureHelper.ToWebPBytes calls; it hands the encoding on
// to the native FreeImage library (Debian libfreeimage3, built with WebP) through the FreeImageAPI stand-in.

using System;
using System.Drawing;
using System.IO;
using FreeImageAPI;

/// <summary>
/// Encodes a bitmap to WebP file bytes (RIFF/WEBP).
/// </summary>
public class WebP : IDisposable
{
    const FREE_IMAGE_FORMAT FIF_WEBP = (FREE_IMAGE_FORMAT)35;

    public byte[] EncodeLossy(Bitmap bmp, int quality)
    {
        using (FreeImageBitmap image = new FreeImageBitmap(bmp))
        using (MemoryStream ms = new MemoryStream())
        {
            // FreeImage takes the quality (1..100) as the save flags of a lossy WebP
            image.Save(ms, FIF_WEBP, (FREE_IMAGE_SAVE_FLAGS)quality);
            return ms.ToArray();
        }
    }

    public void Dispose()
    {
    }
}
