namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 可以保存到多级存储节点（IStorage）中的对象
    /// </summary>
    public interface IStoragePersist
    {
        /// <summary>
        /// 从存储节点中读取
        /// </summary>
        void Load(IStorage storage);

        /// <summary>
        /// 保存到存储节点
        /// </summary>
        void Save(IStorage storage);
    }
}
