/*
 * Mirrors the synchronous map data reads as void calls whose byte array result arrives through the
 * matching Completed event, wrapped in TypedEventArgs. Nothing comes back from the call itself, so
 * a handler must be attached to that event to see the data. The event and call names pair one to
 * one, e.g. ReadLayerBlockAsync with ReadLayerBlockCompleted.
 */
using System;
using Ralrarix.Kernel;

namespace Ralrarix.AppService
{
    /// <summary>
    /// 地图数据服务
    /// </summary>
    public interface IMapDataServiceAsync
    {
        event EventHandler<TypedEventArgs<byte[]>> ReadLegendDBCompleted;
        event EventHandler<TypedEventArgs<byte[]>> ReadCompoundMapCompleted;
        event EventHandler<TypedEventArgs<byte[]>> ReadCompoundMapIndexCompleted;
        event EventHandler<TypedEventArgs<byte[]>> ReadLayerBlockCompleted;
        event EventHandler<TypedEventArgs<byte[]>> ReadLayerIndexCompleted;
        event EventHandler<TypedEventArgs<byte[]>> ReadImageLegendCompleted;

        void ReadLegendDBAsync(string spaDBName);
        void ReadCompoundMapAsync(string spaDBName, string mapName);
        void ReadCompoundMapIndexAsync(string spaDBName, string mapName);
        void ReadLayerBlockAsync(string spaDBName, string layerName, int blockNo);
        void ReadLayerIndexAsync(string spaDBName, string layerName);
        void ReadImageLegendAsync(string spaDBName, string imageFileName);//读取影像图例
    }
}
