namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 可以保存到简单存储节点（ISimpleStorage）中的对象
    /// </summary>
    public interface ISimpleStoragePersist
    {
        /// <summary>
        /// 从存储节点中读取
        /// </summary>
        void Load(ISimpleStorage simpleStorage);

        /// <summary>
        /// 保存到存储节点
        /// </summary>
        void Save(ISimpleStorage simpleStorage);
    }
}
