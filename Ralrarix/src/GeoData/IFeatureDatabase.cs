using Ralrarix.Kernel;
using Ralrarix.Database;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// FeatureDatabase服务
    /// </summary>
    public interface IFeatureDatabase:ITransaction
    {
        /// <summary>
        /// 取得关联的属性数据库
        /// </summary>
        /// <returns></returns>
        IDatabase GetDatabase();

        /// <summary>
        /// Gives the storage factory tied to this database.
        /// </summary>
        IFeatureStorageFactory GetFeatureStorageFactory();

        /// <summary>
        /// 取得IFeatureClassStorage(工厂方法)
        /// </summary>
        /// <param name="tableName">存储空间信息的表名称</param>
        /// <param name="attrTableBinding"></param>
        /// <returns></returns>
        IFeatureStorage GetFeatureStorage(
            string tableName,
            IFeatureAttrTableBinding attrTableBinding);
            
    }
}
