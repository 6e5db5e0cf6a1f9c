/*
 * Declares a topology node: a settable 3D position, a read-only 2D view of it, and the numbers of
 * the lines meeting there. ITopoNodeDupService finds an existing node near a point within a
 * precision.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// 拓扑点对象接口
    /// </summary>
    public interface ITopoNode : ITopoBase, IGeoType, ICloneableNoObject
    {
        /// <summary>
        /// 点位置
        /// </summary>
        Point3 Position3
        {
            get;
            set;
        }
        /// <summary>
        /// 点位置
        /// </summary>
        Point Position
        {
            get;
        }
        /// <summary>
        /// 关联拓扑线集合
        /// </summary>
        List<int> LineNos
        {
            get;
        }
    }
    public interface ITopoNodeDupService<TNode>
    {
        TNode FindDupNode(Point3 pt, double precision);
    }
}
