namespace Ralrarix.Kernel.Imaging.Tile
{
    /// <summary>
    /// 墨卡托瓦片源
    /// </summary>
    public interface IMercatorTileSource
    {
        /// <summary>
        /// 瓦片地址
        /// </summary>
        string FormTileUrl(int zoom, int x, int y);
    }
}
