/*
 * Builds WMS GetMap URLs for grid cells and stores the downloaded bytes in the inherited texture
 * cache. The constructor normalises the service URL once. ToImageUrl either appends fixed GetMap
 * parameters or reuses a URL that already carries REQUEST, percent-encodes '/' and ':' after the
 * '?', and then adds a 256x256 BBOX for the cell. OnReadTextureBlockDataCompleted parses the task
 * name made by ToTaskName back into level, x and z to key the cached data.
 */
using System;
using Ralrarix.Kernel.Mat;

namespace Ralrarix.Kernel.Imaging.Tile
{
    public class WmsImageTileReader : ImageTileReaderRoot, IImageTileReader
    {
        internal WmsImageTileReader(ImageTileType tileType, string serviceUrl,string imageName)
            : base(tileType, serviceUrl, imageName)
        {
            _serverUrlUse = ProcessSeverUrl(serviceUrl);
        }

        string _serverUrlUse;

        /// <summary>
        /// A null URL or one shorter than 5 characters becomes "". Without REQUEST, case ignored,
        /// the URL is made to end with '?' or '/'; for example, "host/wms" becomes "host/wms/".
        /// </summary>
        static string ProcessSeverUrl(string rawServerUrl)
        {
            if (string.IsNullOrEmpty(rawServerUrl)) return "";
            if (rawServerUrl.Length < 5) return "";
            if (rawServerUrl.ToUpper().IndexOf("REQUEST") < 0)
            {
                var lastpart = rawServerUrl[rawServerUrl.Length - 1];
                if (lastpart != '?' && lastpart != '/') rawServerUrl += "/";
            }

            return rawServerUrl;
        }
        protected override void OnReadTextureBlockDataCompleted(string taskName, string taskUrl, byte[] data)
        {
            // A null or empty download is recorded through AddEmptyUrl instead of being cached.
            if (data == null || data.Length == 0)
                AddEmptyUrl(taskUrl);
            else
            {
                if (taskName.IndexOf(ImageDataBlock) >= 0)
                {
                    string[] arr = taskName.Split(",".ToCharArray());
                    int level, xIndex, zIndex;
                    // The fields follow the "imageblock,level,x,z" layout from ToTaskName, and a
                    // failed parse leaves the value at 0.
                    int.TryParse(arr[1], out level);
                    int.TryParse(arr[2], out xIndex);
                    int.TryParse(arr[3], out zIndex);
                    var handle = Ralrarix.Kernel.Mat.Index.QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);
                    //备份
                    _textureDataCache.CollectGabage();
                    // Garbage collection runs before each add, so the cache is trimmed before it
                    // grows.
                    _textureDataCache.AddObject(handle, data);
                }

            }
        }

        public override string ToImageUrl(int level, int xIndex, int zIndex)
        {
            string url = _serverUrlUse;
            // A '?' is added only when the URL has none, and the fixed parameters then request the
            // PNG map for layer ImageName in EPSG:4326.
            if (url.ToUpper().IndexOf("REQUEST") < 0)
            {
                if (url.IndexOf('?') < 0) url += "?";
                url += "LAYERS=" + ImageName + "&SERVICE=WMS&VERSION=1.0.0&REQUEST=GetMap&STYLES=&FORMAT=image/png&SRS=EPSG:4326&";
            }
            else
            {
                // A URL that already has REQUEST keeps its own parameters and is only given a
                // trailing '&' so that BBOX can follow.
                url = ParseRawWmsServiceString(url);
            }
            // Only the part from the first '?' on is encoded, so "image/png" becomes "image%2Fpng"
            // and "EPSG:4326" becomes "EPSG%3A4326"; BBOX is appended afterwards and is not
            // encoded.
            url = EncodeParamSpecialChar(url);

            var rect = EarthGridTransform.LevelToEarthRect(level, xIndex, zIndex);
            // The values are written in the order left, top, right, bottom, and the size is always
            // 256x256.
            string tailurl = string.Format("BBOX={0},{1},{2},{3}&WIDTH=256&HEIGHT=256", rect.Left, rect.Top, rect.Right, rect.Bottom);

            return url + tailurl;
        }

        string ParseRawWmsServiceString(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            //后面不可能有问号
            if (url[url.Length - 1] == '/') url = url.Substring(0, url.Length - 1);
            if (url[url.Length - 1] != '&') url += "&";

            return url;
        }

        string EncodeParamSpecialChar(string url)
        {
            int index = url.IndexOf('?');
            if (index < 0) return url;
            string head = url.Substring(0,index);
            
            string tail = url.Substring(index ,url.Length - index);
            tail = tail.Replace("/", "%2F");
            tail = tail.Replace(":", "%3A");

            return head + tail;
        }

        /// <summary>
        /// The parser in OnReadTextureBlockDataCompleted depends on this comma format.
        /// </summary>
        protected override string ToTaskName(int level, int xIndex, int zIndex)
        {
            return "imageblock," + level.ToString() + "," + xIndex.ToString() + "," + zIndex.ToString();
        }
    }

}
