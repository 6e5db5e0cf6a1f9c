using System.Collections.Generic;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 格式规范存储结构,不支持多级结构
    /// </summary>
    public class StorageSimpleStorage : ISimpleStorage
    {
        /// <summary>
        /// Every member forwards to this wrapped storage; this class holds no state of its own
        /// besides the reference.
        /// </summary>
        private IStorage _storage;
        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="storage"></param>
        public StorageSimpleStorage(IStorage storage)
        {
            // The storage is not checked for null here, so a null argument only shows up on the
            // first forwarded call, as a NullReferenceException.
            _storage = storage;
        }
        #region ISimpleStorage 成员

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>一个包含读取的字节值的数组，如果读取失败，数组为空</returns>
        public byte[] ReadData(string dataName)
        {
            // Returns whatever the wrapped storage returns, including null.
            return _storage.ReadData(dataName);
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="dataName">存储名</param>
        /// <param name="dataBuf">需要写入的数据</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool WriteData(string dataName, byte[] dataBuf)
        {
            return _storage.WriteData(dataName, dataBuf);
        }
        /// <summary>
        /// 列出存储结点下面的所有存储数据
        /// </summary>
        /// <returns>存储结点名的列表</returns>
        public List<string> EnumDatas()
        {
            return _storage.EnumDatas();
        }
        /// <summary>
        /// 判断是否包含指定的数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>是否包含</returns>
        public bool Contains(string dataName)
        {
            return _storage.Contains(dataName);
        }
        /// <summary>
        /// 重命名一个存储节点
        /// </summary>
        /// <param name="oldName">原始存储节点名称</param>
        /// <param name="newName">新存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Rename(string oldName, string newName)
        {
            return _storage.Rename(oldName, newName);
        }
        /// <summary>
        /// 删除存储节点
        /// </summary>
        /// <param name="dataName">需要删除的存储节点名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool Remove(string dataName)
        {
            return _storage.Remove(dataName);
        }

        #endregion

        #region IStorage (IStorageRoot) 成员

        /// <summary>
        /// 提交修改, 申请持久化存储
        /// </summary>
        public void Commit()
        {
            // Commit persists through the wrapped storage, while Close and Clear below leave it
            // untouched.
            _storage.Commit();
        }

        /// <summary>
        /// 存储结点是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return _storage.IsReadOnly; }
        }

        /// <summary>
        /// 关闭存储节点
        /// </summary>
        public void Close()
        {
        }
        /// <summary>
        /// 清除存储数据
        /// </summary>
        public void Clear()
        {
        }
        #endregion
    }
}
