/*
 * Builds WMTS GetTile URLs for grid cells and caches the downloaded bytes in the same way as the
 * WMS reader. The constructor makes the service URL end with "wmts?". ToImageUrl maps level to
 * TILEMATRIX 20 − level, zIndex to TILEROW and xIndex to TILECOL.
 */
using System;

namespace Ralrarix.Kernel.Imaging.Tile
{
    public class WmtsImageTileReader : ImageTileReaderRoot, IImageTileReader
    {
        internal WmtsImageTileReader(ImageTileType tileType, string serviceUrl,string imageName)
            : base(tileType, serviceUrl, imageName)
        {
            _serverUrlUse = ProcessSeverUrl(serviceUrl);
        }

        string _serverUrlUse;

        /// <summary>
        /// A null URL or one shorter than 5 characters becomes "". Otherwise '/' is added unless
        /// the URL ends with '?' or '/', and "wmts?" is appended if it is absent; for example,
        /// "host/img_c" becomes "host/img_c/wmts?".
        /// </summary>
        static string ProcessSeverUrl(string rawServerUrl)
        {
            if (string.IsNullOrEmpty(rawServerUrl)) return "";
            if (rawServerUrl.Length < 5) return "";

            var lastpart = rawServerUrl[rawServerUrl.Length - 1];
            if (lastpart != '?' && lastpart != '/') rawServerUrl += "/";

            if (rawServerUrl.ToLower().IndexOf("wmts?") < 0) rawServerUrl += "wmts?";

            return rawServerUrl;
        }
        /// <summary>
        /// Empty downloads are recorded through AddEmptyUrl. Other data is cached under the level,
        /// x and z parsed from the "imageblock,…" task name, with failed parses left at 0.
        /// </summary>
        protected override void OnReadTextureBlockDataCompleted(string taskName, string taskUrl, byte[] data)
        {
            if (data == null || data.Length == 0)
                AddEmptyUrl(taskUrl);
            else
            {
                if (taskName.IndexOf(ImageDataBlock) >= 0)
                {
                    string[] arr = taskName.Split(",".ToCharArray());
                    int level, xIndex, zIndex;
                    int.TryParse(arr[1], out level);
                    int.TryParse(arr[2], out xIndex);
                    int.TryParse(arr[3], out zIndex);
                    var handle = Ralrarix.Kernel.Mat.Index.QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);
                    //备份
                    _textureDataCache.CollectGabage();
                    _textureDataCache.AddObject(handle, data);
                }

            }
        }

        public override string ToImageUrl(int level, int xIndex, int zIndex)
        {
            string url = _serverUrlUse
            + "SERVICE=WMTS&VERSION=1.0.0&REQUEST=GetTile&FORMAT=tiles&TILEMATRIXSET=c&STYLE=default&";
            // This uses the same 20 − n mapping as MercatorTileSource.LevelToZoom, so level 5
            // becomes TILEMATRIX 15.
            level = 20 - level;
            return url + "LAYER=" + ImageName + "&TILEMATRIX=" + level.ToString() + "&TILEROW=" + zIndex.ToString() + "&TILECOL=" + xIndex.ToString() + "&tk=YOUR_TIANDITU_TOKEN";//tk鉴权
        }

        /// <summary>
        /// OnReadTextureBlockDataCompleted depends on this comma format.
        /// </summary>
        protected override string ToTaskName(int level, int xIndex, int zIndex)
        {
            return "imageblock," + level.ToString() + "," + xIndex.ToString() + "," + zIndex.ToString();
        }
    }
}
