/*
 * Holds one intersection of a mesh with a scan line as a read-only 3D position and texture
 * coordinate.
 */
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 网格与扫描线的一次交点的相关信息
    /// </summary>
    class RasterIntersectInfo
    {
        public readonly Point3 Position;
        public readonly Point Uv;

        public RasterIntersectInfo()
        {
        }
        public RasterIntersectInfo(Point3 position, Point uv)
        {
            Position = position;
            Uv = uv;
        }

    }
}
