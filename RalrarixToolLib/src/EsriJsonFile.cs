namespace Ralrarix.ToolLib
{
    /// <summary>
    /// 用于ESRI的Json文件读取
    /// </summary>
    class EsriJsonFile
    {
        /// <summary>
        /// Field names match the ESRI JSON keys directly.
        /// </summary>
        public EsriJsonFeature[] features;
    }

    class EsriJsonGeometry
    {
        public float x, y;  //点要素的坐标
        public float[][][] paths;  //多段线
        public float[][][] rings;  //多边形
    }
}
