/*
 * Declares synchronous reads that return raw byte arrays for a legend database, compound maps and
 * their indexes, layer blocks and indexes, and image legends.
 */
namespace Ralrarix.AppService
{
    /// <summary>
    /// 地图数据服务
    /// </summary>
    public interface IMapDataService
    {
        byte[] ReadLegendDB(string spaDBName);
        byte[] ReadCompoundMap(string spaDBName, string mapName);
        byte[] ReadCompoundMapIndex(string spaDBName, string mapName);
        byte[] ReadLayerBlock(string spaDBName, string layerName, int blockNo);
        byte[] ReadLayerIndex(string spaDBName, string layerName);
        byte[] ReadImageLegend(string spaDBName, string imageFileName);//读取影像图例
    }
}
