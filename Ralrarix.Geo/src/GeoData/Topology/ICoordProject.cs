using System.Windows;

namespace Ralrarix.GeoData.Topology
{
    /// <summary>
    /// 平面坐标投影：正算和反算
    /// </summary>
    public interface ICoordProject
    {
        /// <summary>
        /// 投影正算
        /// </summary>
        Point Project(Point pt);

        /// <summary>
        /// 点集投影正算
        /// </summary>
        Point[] ProjectPoints(Point[] pts);

        /// <summary>
        /// 投影反算
        /// </summary>
        Point UnProject(Point pt);

        /// <summary>
        /// 点集投影反算
        /// </summary>
        Point[] UnProjectPoints(Point[] pts);
    }
}
