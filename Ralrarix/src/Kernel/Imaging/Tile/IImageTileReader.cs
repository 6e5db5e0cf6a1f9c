namespace Ralrarix.Kernel.Imaging.Tile
{
    /// <summary>
    /// 影像瓦片读取器
    /// <remarks>没有通过本接口的调用,使用者转换成具体的读取器(ImageTileReaderRoot的子类)</remarks>
    /// </summary>
    public interface IImageTileReader
    {
    }
}
