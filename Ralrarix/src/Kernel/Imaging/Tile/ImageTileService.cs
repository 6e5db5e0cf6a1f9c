/*
 * Hands out image tile readers and reuses them. ParamFromService turns an ImageService value into
 * a service URL and an ImageTileType. GetImageTileReader then dispatches on that type to one
 * private getter per reader class. Each getter keeps its own static table keyed by the lower-cased
 * service URL and name, so repeated requests for the same source return the same reader instance
 * to every caller in the process.
 */
using System;

namespace Ralrarix.Kernel.Imaging.Tile
{
    public class ImageTileService
    {
        /// <summary>
        /// There is one static cache per reader class, each filled by its getter and never emptied
        /// in this class.
        /// </summary>
        static private Hashtable<string, RalrarixImageTileReader> _ralrarixTileReaders = new Hashtable<string, RalrarixImageTileReader>();

        static private Hashtable<string, MercatorImageTileReader> _mecatorTileReaders = new Hashtable<string, MercatorImageTileReader>();

        static private Hashtable<string, WmtsImageTileReader> _wmtsTileReaders = new Hashtable<string, WmtsImageTileReader>();

        static private Hashtable<string, WmsImageTileReader> _wmsTileReaders = new Hashtable<string, WmsImageTileReader>();
        //资源名应该加入区分符合，以便避免名字冲突
        static private string FormFullName(string serviceUrl, string imageName)
        {
            // Lower-casing makes keys ignore case, so "Svc" and "svc" share one reader. For
            // example, the URL "a/" with name "X" gives the key "a/_x", and a null part
            // concatenates as an empty string.
            return (serviceUrl + "_" + imageName).ToLower();
        }

        /// <summary>
        /// 由影像提供者名称，获取影像的服务URL和类型
        /// </summary>
        /// <param name="service"></param>
        /// <param name="serviceUrl"></param>
        /// <param name="imageType"></param>
        /// <returns></returns>
        static public bool ParamFromService(ImageService service, out string serviceUrl, out ImageTileType imageType)
        {
            // Any service not handled in the switch leaves the URL empty, so the method returns
            // false and the Ralrarix type is just a default.
            serviceUrl = "";
            imageType = ImageTileType.Ralrarix;
            switch (service)
            {
                case ImageService.TianDiTuImage://天地图影像
                    imageType = ImageTileType.TianDiTu;
                    serviceUrl = "http://t5.tianditu.com/img_c/";
                    break;
                case ImageService.TianDiTuImageAnno://天地图影像标注
                    imageType = ImageTileType.TianDiTu;
                    serviceUrl = "http://t5.tianditu.com/cia_c/";
                    break;
                case ImageService.TianDiTuTerrain://天地图地形图
                    imageType = ImageTileType.TianDiTu;
                    serviceUrl = "http://t0.tianditu.com/ter_c/";
                    break;
                case ImageService.TianDiTuTerrainAnno://天地图地形图标注
                    imageType = ImageTileType.TianDiTu;
                    serviceUrl = "http://t0.tianditu.com/cta_c/";
                    break;
                case ImageService.TianDiTuMap://天地图地图矢量
                    imageType = ImageTileType.TianDiTu;
                    serviceUrl = "http://t0.tianditu.com/vec_c/";
                    break;
                case ImageService.TianDiTuMapAnno://天地图地图矢量标注
                    imageType = ImageTileType.TianDiTu;
                    serviceUrl = "http://t0.tianditu.com/cva_c/";
                    break;
            }
            // Success is defined only by a URL having been set.
            return !string.IsNullOrEmpty(serviceUrl);
        }
        /// <summary>
        /// 获取影像待处理对象
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        static public IImageTileReader GetImageTileReaderFromProvider(ImageService provider)
        {
            string serviceUrl;
            ImageTileType imageType;
            // An unknown provider returns null before any cache is touched.
            if (!ParamFromService(provider, out serviceUrl, out imageType)) return null;

            return GetImageTileReader(imageType, serviceUrl);
        }

        static public IImageTileReader GetImageTileReader(ImageTileType imageType, string serviceUrl, string imageName = "")
        {
            // The Google case ignores imageName and keys by the type name, while the TianDiTu case
            // takes its layer name from the URL and ignores the imageName argument.
            switch (imageType)
            {
                case ImageTileType.Ralrarix:
                    return GetRalrarixImageTileReader(serviceUrl, imageName);
                case ImageTileType.Google:
                    return GetMercatorImageTileReader(ImageTileType.Google, serviceUrl);
                case ImageTileType.Wms:
                    return GetWmsImageTileReader(imageType, serviceUrl, imageName);
                case ImageTileType.TianDiTu:
                    //提取图层名字
                    IImageTileReader reader0 = GetWmtsImageTileReader(ImageTileType.TianDiTu, serviceUrl, GetTianDituImageName(serviceUrl));
                    // The flag is set only for that one service URL, on the cached instance, and
                    // it is set again on each call, including cache hits.
                    if (reader0 != null && serviceUrl == "http://t5.tianditu.com/img_c/")
                        SystemHelper.CastObject<WmtsImageTileReader>(reader0).IgnoreNullImageNotify = true;
                    return reader0;
                default:
                    break;
            }
            return null;
        }

        static private string GetTianDituImageName(string serviceUrl)
        {
            // Takes the three characters just before the first underscore, so a path segment
            // "img_c" gives "img"; with no underscore, or one at index 3 or lower, it gives an
            // empty name.
            int index = serviceUrl.IndexOf('_');
            if(index > 3)return serviceUrl.Substring(index - 3, 3);

            return "";
        }

        /// <summary>
        /// 获取Ralrarix影像数据绘制
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="imageName"></param>
        /// <returns></returns>
        static private RalrarixImageTileReader GetRalrarixImageTileReader(string serviceUrl, string imageName)
        {
            // Get-or-create, in which the first request builds the reader and later requests with
            // the same key return it.
            string fullName = FormFullName(serviceUrl, imageName);
            if (_ralrarixTileReaders.ContainsKey(fullName))return _ralrarixTileReaders[fullName];

            RalrarixImageTileReader reader = new RalrarixImageTileReader(ImageTileType.Ralrarix, serviceUrl, imageName);
            _ralrarixTileReaders[fullName] = reader;
            return reader;
        }
        /// <summary>
        /// 获取瓦片管理数据
        /// </summary>
        /// <param name="imageType"></param>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        static private MercatorImageTileReader GetMercatorImageTileReader(ImageTileType imageType, string serviceUrl)
        {
            // The key uses the type name in place of an image name, so one Mercator reader exists
            // per URL and type.
            string fullName = FormFullName(serviceUrl, imageType.ToString());
            if (_mecatorTileReaders.ContainsKey(fullName)) return _mecatorTileReaders[fullName];

            MercatorImageTileReader reader = new MercatorImageTileReader(imageType,serviceUrl);
            _mecatorTileReaders[fullName] = reader;

            return reader;
        }

        static private WmtsImageTileReader GetWmtsImageTileReader(ImageTileType imageType, string serviceUrl, string imageName)
        {
            string fullName = FormFullName(serviceUrl, imageName);
            // Same get-or-create pattern, keyed by URL and layer name.
            if (_wmtsTileReaders.ContainsKey(fullName))return _wmtsTileReaders[fullName];

            WmtsImageTileReader reader = new WmtsImageTileReader(imageType, serviceUrl, imageName);
            _wmtsTileReaders[fullName] = reader;

            return reader;
        }

        static private WmsImageTileReader GetWmsImageTileReader(ImageTileType imageType, string serviceUrl, string imageName)
        {
            string fullName = FormFullName(serviceUrl, imageName);
            // Same get-or-create pattern as the other getters, for WMS readers.
            if (_wmsTileReaders.ContainsKey(fullName)) return _wmsTileReaders[fullName];

            WmsImageTileReader reader = new WmsImageTileReader(imageType, serviceUrl, imageName);
            _wmsTileReaders[fullName] = reader;

            return reader;
        }
    }

}
