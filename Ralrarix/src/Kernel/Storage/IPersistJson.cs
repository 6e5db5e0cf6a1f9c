namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 标记对象用json格式进行序列化
    /// </summary>
    public interface IPersistJson
    {
        /// <summary>
        /// json中记录的类名
        /// </summary>
        string GetJsonClassName();
    }
}
