namespace Ralrarix.GeoData
{
    /// <summary>
    /// 要素存储工厂的异步版本
    /// </summary>
    public interface IFeatureStorageFactoryAsync
    {
    }
}
