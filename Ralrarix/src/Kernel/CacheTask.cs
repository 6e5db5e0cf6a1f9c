/*
 * Immutable pair of a cache key to load and its priority; both are fixed in the constructor and
 * only exposed for reading.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 缓存加载任务
    /// </summary>
    public class CacheTask<TKey>
    {
        private TKey _key;
        private int _priority;

        public CacheTask(TKey key, int priority)
        {
            _key = key;
            _priority = priority;
        }

        /// <summary>
        /// 要加载的键
        /// </summary>
        public TKey Key
        {
            get { return _key; }
        }

        /// <summary>
        /// 优先度，数字越大优先度越高
        /// </summary>
        public int Priority
        {
            get { return _priority; }
        }
    }
}
