using System.Collections.Generic;
using Ralrarix.Database;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// 数据_属性表绑定规则接口
    /// </summary>
    public interface IFeatureAttrTableBinding
    {
        /// <summary>
        /// 获取某个FeatureDataset所有属性表名称与表结构
        /// </summary>
        /// <param name="mainTableName"></param>
        void EnumTableInfos(string mainTableName, out List<string> attrTableNames, out List<List<FieldSchema>> attrTableSchemas);

        /// <summary>
        /// 绑定一个属性表名称与表结构
        /// </summary>
        /// <param name="mainTableName"></param>
        /// <param name="geoType"></param>
        /// <param name="template"></param>
        /// <param name="attrTableName"></param>
        /// <param name="attrTableSchemas"></param>
        void GetAttrTableInfo(string mainTableName,  GeoType geoType, string template, out string attrTableName, out List<FieldSchema> attrTableSchemas);
    }
}
