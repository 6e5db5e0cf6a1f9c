namespace Ralrarix.GeoData
{
    /// <summary>
    /// 具有几何类型的对象
    /// </summary>
    public interface IGeoType
    {
        /// <summary>
        /// 几何类型
        /// </summary>
        GeoType GeoType { get; }
    }
}
