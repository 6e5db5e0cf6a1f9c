namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 支持多级结构的存储节点（子存储节点 + 数据）
    /// </summary>
    public interface IStorage : ISimpleStorage
    {
        /// <summary>
        /// 判断是否包含指定的数据
        /// </summary>
        /// <param name="name">数据名称</param>
        /// <returns>是否包含</returns>
        bool Contains(string name);

        /// <summary>
        /// 重命名一个存储数据
        /// </summary>
        /// <param name="oldName">原始名称</param>
        /// <param name="newName">新名称</param>
        /// <returns>成功则返回true，否则返回false</returns>
        bool Rename(string oldName, string newName);

        /// <summary>
        /// 打开子存储节点
        /// </summary>
        /// <param name="name">子存储节点名称</param>
        /// <param name="autoCreate">不存在时是否自动创建</param>
        /// <returns>子存储节点，不存在且不创建时为null</returns>
        IStorage OpenStorage(string name, bool autoCreate);
    }
}
