using Ralrarix.Database;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// FeatureDatabase服务
    /// </summary>
    public interface IFeatureDatabaseAsync
    {
        /// <summary>
        /// 取得关联的属性数据库
        /// </summary>
        /// <returns></returns>
        IDatabaseAsync GetDatabaseAsync();

        /// <summary>
        /// Async version of the storage factory.
        /// </summary>
        IFeatureStorageFactoryAsync GetFeatureStorageFactoryAsync();

        /// <summary>
        /// 取得IFeatureClassStorageAsync
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        IFeatureStorageAsync GetFeatureStorageAsync(string tableName);
    }
}
