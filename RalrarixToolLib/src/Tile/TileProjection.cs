using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// 瓦片数据的坐标投影，JSON: projection{srs, srsOrigin{x,y,z}}
    /// </summary>
    public class TileProjection
    {
        /// <summary>
        /// SRS 表示坐标系统
        /// 格式为：epsg: 4326
        /// </summary>
        public string SRS;
        /// <summary>
        /// SrsOrigin 表示原点坐标
        /// </summary>
        public Vector3 SrsOrigin;

        public TileProjection()
        { }

        public TileProjection(string srs, Vector3 srsOrigin)
        {
            this.SRS = srs;
            this.SrsOrigin = srsOrigin;
        }
    }
}
