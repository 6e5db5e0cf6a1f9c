/*
 * Tile reader that addresses blocks on a service by image name, level and transformed indices,
 * relying on the base class for caching and downloads; it offers no bitmaps.
 */
using System.Windows;

namespace Ralrarix.Kernel.Imaging.Tile
{
    public class RalrarixImageTileReader : ImageTileReaderRoot, IImageTileReader
    {
        internal RalrarixImageTileReader(ImageTileType tileType, string serviceUrl, string imageName)
            : base(tileType, serviceUrl, imageName) { }
        #region IImageTileReader 成员

        public override string ToImageUrl(int level, int xIndex, int zIndex)
        {
            // Both indices go through a fixed linear transform before they enter the query, e.g. x
            // 2 becomes 2*17+8498187 = 8498221.
            xIndex = xIndex * 17 + 8498187;
            zIndex = zIndex * 17 + 5849815;
            return ServiceUrl + "ReadBlock?imageName=" + ImageName
                            + "&level=" + level.ToString()
                            + "&xIndex=" + xIndex.ToString()
                            + "&zIndex=" + zIndex.ToString();
        }

        public override WriteableBitmapEx AccessBlockBitmap(int level, int xIndex, int zIndex)
        {
            return null;
        }

        #endregion
    }
}
