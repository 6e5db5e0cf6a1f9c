/*
 * Pairs a tile root name with the index entries of its nodes.
 */
namespace Ralrarix.ToolLib.Tile
{
    /// <summary>
    /// 一组瓦片：根目录名称及其索引信息
    /// </summary>
    public class TileInfoGroup
    {
        public string Root;
        public TileInfo[] Infos;
    }
}
