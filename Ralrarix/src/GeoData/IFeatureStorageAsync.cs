namespace Ralrarix.GeoData
{
    /// <summary>
    /// 要素存储的异步版本
    /// </summary>
    public interface IFeatureStorageAsync
    {
    }
}
