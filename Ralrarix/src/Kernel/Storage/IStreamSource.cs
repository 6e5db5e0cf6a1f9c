namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 数据流来源，分块拉取数据（写入大数据时使用）
    /// </summary>
    public interface IStreamSource
    {
        /// <summary>
        /// 读取最多count个字节到buf的offset处
        /// </summary>
        /// <returns>实际读取的字节数，0或负数表示结束</returns>
        int ReadData(byte[] buf, int offset, int count);
    }
}
