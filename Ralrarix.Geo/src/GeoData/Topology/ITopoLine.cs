/*
 * Declares a topology line as its start and end node numbers plus its vertex list. The vertices
 * can be set as 3D points and read as 2D points, and the line also carries the shared topology,
 * geometry-type and cloning contracts.
 */
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// 拓扑线对象
    /// </summary>
    public interface ITopoLine : ITopoBase, IGeoType, ICloneableNoObject
    {
        /// <summary>
        /// 起始拓扑点编号
        /// </summary>
        int Start
        {
            get;
            set;
        }
        /// <summary>
        /// 终止拓扑点编号
        /// </summary>
        int End
        {
            get;
            set;
        }
        /// <summary>
        /// 线形点集
        /// </summary>
        Point3[] Points3
        {
            get;
            set;
        }
        /// <summary>
        /// 线形点集
        /// </summary>
        Point[] Points
        {
            get;
        }
    }
}
