/*
 * Extends the tile layer config with the BIM scene so that a single file holds both.
 */
using Ralrarix.ToolLib.Tile;

namespace BelviTec
{
    class BimTileLayerConfig : TileLayerConfig
    {
        public BimJsonScene Scene;
    }
}
