using System.Collections.Generic;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 格式规范存储结构,不支持多级结构：按名称存取的数据块
    /// </summary>
    public interface ISimpleStorage : IStorageRoot
    {
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>读取的字节数组，失败时为null</returns>
        byte[] ReadData(string dataName);

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="dataName">存储名</param>
        /// <param name="dataBuf">需要写入的数据</param>
        /// <returns>成功则返回true，否则返回false</returns>
        bool WriteData(string dataName, byte[] dataBuf);

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="dataName">数据名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        bool Remove(string dataName);

        /// <summary>
        /// 列出存储结点下面的所有存储数据
        /// </summary>
        /// <returns>数据名的列表</returns>
        List<string> EnumDatas();
    }
}
