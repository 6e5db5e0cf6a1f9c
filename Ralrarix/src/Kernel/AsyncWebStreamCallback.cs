namespace Ralrarix.Kernel
{
    /// <summary>
    /// Web数据读取完毕回调
    /// </summary>
    public delegate void AsyncWebStreamCallback(string taskName, string url, byte[] data);
}
