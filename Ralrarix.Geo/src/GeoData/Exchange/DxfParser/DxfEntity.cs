/*
 * Base class of every DXF entity type. Importer feeds each code/value pair of an entity to
 * ReadGroup; subclasses take their own codes and pass the rest down here. This class keeps only
 * the layer name from code 8, and Importer later turns that name into a shared Layer object.
 */
using System.Globalization;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// DXF图元基类：由组码/值对填充，转换成几何图形
    /// </summary>
    public abstract class DxfEntity
    {
        /// <summary>
        /// 所在图层（没有8组码时为null）
        /// </summary>
        public DxfLayer Layer;

        /// <summary>
        /// 8组码给出的图层名
        /// </summary>
        internal string LayerName;

        /// <summary>
        /// 读取一个组码/值对
        /// </summary>
        internal virtual void ReadGroup(int code, string value)
        {
            if (code == 8)
            {
                LayerName = value;
            }
        }

        /// <summary>
        /// 转换成几何图形，不能转换时返回null
        /// </summary>
        public abstract Geometry GetGeometry();

        /// <summary>
        /// Text that fails to parse gives 0 rather than an exception, so a malformed or missing
        /// coordinate becomes 0. Invariant culture keeps '.' as the decimal separator whatever the
        /// system locale.
        /// </summary>
        protected static double ToDouble(string value)
        {
            double result;
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// Same rule for integers: unparseable text gives 0.
        /// </summary>
        protected static int ToInt(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }
    }
}
