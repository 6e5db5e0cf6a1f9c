using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.GeoData
{
    /// <summary>
    /// 几何图形存储，编号从1开始
    /// </summary>
    public interface IGeometryStorage : IStorageRoot
    {
        /// <summary>
        /// 所有图形的范围
        /// </summary>
        Rect Bounds { get; }

        /// <summary>
        /// 图形个数
        /// </summary>
        int Count { get; }

        /// <summary>
        /// 坐标类型
        /// </summary>
        int CoordType { get; set; }

        /// <summary>
        /// 按编号取图形
        /// </summary>
        Geometry this[int no] { get; }

        /// <summary>
        /// 加入图形，设置并返回它的编号
        /// </summary>
        int Add(Geometry geometry);

        /// <summary>
        /// 按图形的编号替换
        /// </summary>
        bool Modify(Geometry geometry);

        /// <summary>
        /// 按编号删除
        /// </summary>
        bool Delete(int no);

        /// <summary>
        /// 查找范围内的图形
        /// </summary>
        List<Geometry> Search(Rect range);
    }
}
