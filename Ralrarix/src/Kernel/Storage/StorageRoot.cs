namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 持久化仓库的根节点
    /// </summary>
    public abstract class StorageRoot : IStorageRoot
    {
        /// <summary>
        /// 只读标识
        /// </summary>
        protected bool _readOnly;
        /// <summary>
        /// 创建一个只读的存储根节点
        /// </summary>
        public StorageRoot()
        {
            // A bare root starts read-only; subclasses that can write set _readOnly themselves in
            // their constructors.
            _readOnly = true;
        }

        /// <summary>
        /// 表示节点是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return _readOnly; }
        }

        /// <summary>
        /// 提交更改（持久化保存）
        /// </summary>
        public void Commit()
        {
        }

        /// <summary>
        /// 放弃更改（持久化保存）
        /// </summary>
        public void Rollback()
        {
        }

        /// <summary>
        /// 关闭节点
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// 清除节点
        /// </summary>
        public void Clear()
        {
        }

    }
}
