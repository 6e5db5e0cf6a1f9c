namespace Ralrarix.ToolLib
{
    /// <summary>
    /// Json要素的基类(EsriJsonFeature等)，serialized by Json.NET through the runtime type
    /// </summary>
    class GeoJsonFeatureBase
    {
    }

    /// <summary>
    /// GeoJSON的要素，GeoJsonFeatureCollection.features 的元素
    /// </summary>
    class GeoJsonFeature : GeoJsonFeatureBase
    {
    }
}
