/*
 * Forms a tile URL by appending x, y and zoom query parameters to the layer service string given
 * at construction.
 */
namespace Ralrarix.Kernel.Imaging.Tile {
    class GoogleTileSource : IMercatorTileSource {
        string layerService;
        public GoogleTileSource(string layerService) {
            this.layerService = layerService;
        }
        public string FormTileUrl(int zoom, int tileX, int tileY) {
            return layerService + string.Format("&x={0}&y={1}&z={2}", tileX, tileY, zoom);
        }
    }
}
