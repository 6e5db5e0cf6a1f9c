namespace Ralrarix.Kernel.Imaging.Tile
{
    /// <summary>
    /// 预置的影像服务
    /// </summary>
    public enum ImageService
    {
        /// <summary>
        /// 天地图影像
        /// </summary>
        TianDiTuImage,
        /// <summary>
        /// 天地图影像标注
        /// </summary>
        TianDiTuImageAnno,
        /// <summary>
        /// 天地图地形图
        /// </summary>
        TianDiTuTerrain,
        /// <summary>
        /// 天地图地形图标注
        /// </summary>
        TianDiTuTerrainAnno,
        /// <summary>
        /// 天地图地图矢量
        /// </summary>
        TianDiTuMap,
        /// <summary>
        /// 天地图地图矢量标注
        /// </summary>
        TianDiTuMapAnno
    }
}
