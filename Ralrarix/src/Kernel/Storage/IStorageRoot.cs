namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 持久化仓库的根节点接口
    /// </summary>
    public interface IStorageRoot
    {
        /// <summary>
        /// 表示节点是否只读
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// 提交更改（持久化保存）
        /// </summary>
        void Commit();

        /// <summary>
        /// 清除节点
        /// </summary>
        void Clear();
    }
}
