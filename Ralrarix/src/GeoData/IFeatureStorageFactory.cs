namespace Ralrarix.GeoData
{
    /// <summary>
    /// 要素存储的创建、删除
    /// </summary>
    public interface IFeatureStorageFactory
    {
        /// <summary>
        /// 创建要素存储
        /// </summary>
        /// <param name="name">表名</param>
        /// <param name="attrFieldString">属性字段定义串</param>
        /// <param name="enableLog">是否记录日志</param>
        bool CreateFeatureStorage(string name, string attrFieldString, bool enableLog);

        /// <summary>
        /// 删除要素存储
        /// </summary>
        bool DropFeatureStorage(string name);

        /// <summary>
        /// 要素存储是否存在
        /// </summary>
        bool IsFeatureStorageExists(string name);
    }
}
