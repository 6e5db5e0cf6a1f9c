/*
 * Feature store that is both a storage root and a named object. It exposes overall bounds, a count
 * and a settable coordinate type. Features are read by integer number or uuid and edited by
 * number. Searches run by rectangle or by SQL where clause plus spatial conditions, returning
 * either Feature lists or a MemoryDataTable.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel.Storage;
using Ralrarix.Database;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// FeatureStorage(FeatureStorage中GetAttributes获取到的属性一定包含只读的OID的)
    /// </summary>
    public interface IFeatureStorage : IStorageRoot,INameObject
    {
        #region 属性

        Rect Bounds { get; }
        int Count { get; }
        int CoordType { get; set; }
        #endregion

        /// <summary>
        /// attrFieldNames may be left out, in which case null is passed.
        /// </summary>
        Feature this[int no, string[] attrFieldNames = null]
        { get; }
        Feature GetByUuid(string uuid, string[] attrFieldNames);

        int Add(Feature feature);
        bool Modify(Feature feature);
        bool ModifyTemplate(int no, string templateValue);
        bool ModifyAttr(int no, DataRowEdit attrDataRow);
        bool Delete(int no);

        List<Feature> SearchRect(Rect range, string[] attrFields);

        List<Feature> Search(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields);

        //取出只读数据表，推荐使用这个方法
        MemoryDataTable SearchDataSet(string sqlWhere, SpatialCondition[] spatialConditions, string[] attrFields);
    }
}
