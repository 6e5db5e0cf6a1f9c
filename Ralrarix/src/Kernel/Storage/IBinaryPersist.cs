namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 可以用二进制流保存、读取的对象
    /// </summary>
    public interface IBinaryPersist
    {
        /// <summary>
        /// 写入二进制流
        /// </summary>
        void Save(GeoBinaryWriter writer);

        /// <summary>
        /// 从二进制流读取
        /// </summary>
        void Load(GeoBinaryReader reader);
    }
}
