using System.Windows;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// 委托：导入文件每读取一个几何对象之后，执行的动作
    /// </summary>
    public delegate void DelegateOnAfterImportOneGeometry();

    /// <summary>
    /// 导入文件信息
    /// </summary>
    public struct DataImportInfo
    {
        /// <summary>
        /// 空间数据类型
        /// </summary>
        public GeoType GeoType;
        /// <summary>
        /// 空间数据总数
        /// </summary>
        public int GeometryTotal;
        /// <summary>
        /// 文件总行数
        /// </summary>
        public int FileLineCount;
        /// <summary>
        /// 范围
        /// </summary>
        public Rect Bounds;
        /// <summary>
        /// 是否存在附属文本信息
        /// </summary>
        public bool HasAnno;
        /// <summary>
        /// 是否存在属性字段信息
        /// </summary>
        public bool HasAttr;

    }
}
