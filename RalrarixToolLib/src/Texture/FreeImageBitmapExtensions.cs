using FreeImageAPI;

namespace Ralrarix.ToolLib.Texture
{
    /// <summary>
    /// FreeImageBitmap 的扩展方法，转到 TextureHelper
    /// (TextureHelper is not a static class, so it cannot hold extension methods itself).
    /// </summary>
    public static class FreeImageBitmapExtensions
    {
        /// <summary>
        /// WebP bytes at lossy quality 75; converts the image to FIT_BITMAP in place; null on
        /// any error.
        /// </summary>
        public static byte[] ToWebPBytes(this FreeImageBitmap srcImage)
        {
            return TextureHelper.ToWebPBytes(srcImage);
        }

        /// <summary>
        /// Rescales the image in place (power-of-two sizes) until its smaller side fits maxSize.
        /// </summary>
        public static void VerifyMinSizeTextureInPlace(this FreeImageBitmap srcImage, int maxSize)
        {
            TextureHelper.VerifyMinSizeTextureInPlace(srcImage, maxSize);
        }
    }
}
