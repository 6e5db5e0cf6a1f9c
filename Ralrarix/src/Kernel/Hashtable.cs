using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 哈希表
    /// <remarks>取值时键不存在返回默认值,不抛异常;赋值时不存在则添加,存在则替换</remarks>
    /// </summary>
    public class Hashtable<TKey, TValue> : Dictionary<TKey, TValue>, IHashtable<TKey, TValue>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// A missing key gives default(TValue), so null for reference types and 0 for numbers.
        /// Only this indexer is lenient: a call through IDictionary still throws.
        /// </summary>
        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (TryGetValue(key, out value))
                {
                    return value;
                }
                return default(TValue);
            }
            set
            {
                base[key] = value;
            }
        }

        /// <summary>
        /// 枚举所有键(返回副本,遍历时可以删除)
        /// </summary>
        public List<TKey> EnumKeys()
        {
            return new List<TKey>(Keys);
        }

        /// <summary>
        /// 枚举所有值(返回副本)
        /// </summary>
        public List<TValue> EnumValues()
        {
            return new List<TValue>(Values);
        }
    }
}
