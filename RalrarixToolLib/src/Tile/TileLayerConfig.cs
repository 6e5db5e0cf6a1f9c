/*
 * Top-level layer settings that TileInfoWriter serializes as camelCase JSON: groups, top-tile use,
 * projection and version.
 */
namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// 瓦片图层配置(tileset.json.xz)，可派生以附加其它数据
    /// </summary>
    public class TileLayerConfig
    {
        public TileInfoGroup[] Groups;
        /// <summary>
        /// 是否使用顶部瓦片(top)
        /// </summary>
        public bool IsUseTop;
        public TileProjection Projection;    // 坐标投影
        public readonly int Version = 2;
    }
}
