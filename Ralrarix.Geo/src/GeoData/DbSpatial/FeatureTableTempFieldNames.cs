/*
 * Declares one internal constant column name, GEOOBJSTR, for temporary use in feature-table
 * queries, apart from the fixed feature-table columns listed in the comment below.
 */
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Log;


namespace Ralrarix.GeoData.DbSpatial
{
    /*
     *要素表都必须存在此字字段
          "GEONO"        //自增字段 No=-1，自动从表中获取
          "GEOTYPE"      //要素的类型
          "GEOOBJTYPE"   //空间要素的模板是别名
          "GEOUUID"      //唯一码
          "GEOOBJ"       //要素的空间数据BLOB
          "GEOTOPO"      //要素对应的拓扑对象序列
       */

    /// <summary>
    /// 要素表查询中的临时字段名称
    /// </summary>
    internal static class FeatureTableTempFieldNames
    {
        public const string ObjectString = "GEOOBJSTR";
    }  
}
