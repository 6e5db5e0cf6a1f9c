namespace Ralrarix.Kernel
{
    /// <summary>
    /// 影像瓦片服务类型
    /// </summary>
    public enum ImageTileType
    {
        /// <summary>
        /// 自有影像服务
        /// </summary>
        Ralrarix,
        /// <summary>
        /// Google(墨卡托)瓦片
        /// </summary>
        Google,
        /// <summary>
        /// WMS服务
        /// </summary>
        Wms,
        /// <summary>
        /// 天地图(WMTS)
        /// </summary>
        TianDiTu
    }
}
