using System.Collections.Generic;
using Ralrarix.Kernel.Log;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// 要素表的修改日志：记录增加、删除、修改的要素编号，按检查点查询快照
    /// </summary>
    public interface IFeatureTableLogManager : ILogManager
    {
        /// <summary>
        /// 记录一次增加
        /// </summary>
        void PushAddItem(int no);

        /// <summary>
        /// 记录一次删除
        /// </summary>
        void PushDeleteItem(int no);

        /// <summary>
        /// 记录一次修改
        /// </summary>
        void PushModifyItem(int no);

        /// <summary>
        /// 查询检查点时的要素
        /// </summary>
        List<Feature> QuerySnapshotObjects(int snapShotId, string sqlWhere, SpatialCondition[] spatialConditions = null, string[] attrFieldNames = null);
    }
}
