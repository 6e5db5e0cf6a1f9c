/*
 * Bundles a tile type, a service URL and an image name into an object whose readonly fields are
 * set once, by its only constructor.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 动态瓦片读取信息
    /// </summary>
    public class ImageTileReaderInfo
    {
        public readonly ImageTileType TileType;
        public readonly string ServiceUrl;
        public readonly string ImageName;

        public ImageTileReaderInfo(ImageTileType tileType, string serviceUrl, string imageName)
        {
            TileType = tileType;
            ServiceUrl = serviceUrl;
            ImageName = imageName;
        }
    }
    
}
