/*
 * Declares topology polygons and a read-only polygon set. The set extends the line-set read
 * interface with polygon count, lookup by number, enumeration, and selection near a point within a
 * radius or inside a rectangle, so one object answers node, line and polygon queries.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// 拓扑Poly图元
    /// </summary>
    public interface ITopoPoly : ITopoBase, IGeoType, ICloneableNoObject
    {
        /// <summary>
        /// 区域点集
        /// </summary>
        Point[] Points
        {
            // Unlike ITopoLine, only 2D points are exposed and there is no setter.
            get;
        }
    }
  
    /// <summary>
    /// 拓扑面图数据集的只读接口
    /// </summary>
    public interface ITopoPolySetRead<TNode, TLine, TPoly> : ITopoLineSetRead<TNode, TLine>
       where TNode : ITopoNode
        where TLine : ITopoLine
        where TPoly : ITopoPoly
    {
        /// <summary>
        /// 拓扑区域数量
        /// </summary>
        int PolyCount
        { 
            // Counted separately from NodeCount and LineCount, which come from the inherited
            // line-set interface.
            get; 
        }
        /// <summary>
        /// 查询拓扑区域
        /// </summary>
        /// <param name="no">拓扑区域的编号</param>
        TPoly GetPoly(int no);
        /// <summary>
        /// 遍历拓扑区域
        /// </summary>
        List<TPoly> EnumPolys();
       
        /// <summary>
        /// 在某区域中搜索一个拓扑区域对象
        /// </summary>
        /// <param name="pt">点（测地坐标）</param>
        /// <param name="radius">精度范围</param>
        /// <returns>TopoPoly</returns>
        TPoly SelectOnePoly(Point3 pt, double radius);

        /// <summary>
        /// 在某区域中搜索拓扑区域对象
        /// </summary>
        /// <param name="range">区域范围</param>
        /// <returns>List of TopoPoly</returns>
        List<TPoly> SelectPolys(Rect range);
    }
    
}
