namespace Ralrarix.Kernel.Memory
{
    /// <summary>
    /// 缓存对象加载器
    /// </summary>
    public interface IObjectLoader<TKey, TObject>
    {
        /// <summary>
        /// 加载键对应的对象
        /// </summary>
        TObject LoadObject(TKey key);

        /// <summary>
        /// 对象移出缓存时释放
        /// </summary>
        void ReleaseObject(TKey key, TObject obj);
    }
}
