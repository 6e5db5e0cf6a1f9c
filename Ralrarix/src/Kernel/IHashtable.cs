/*
 * Minimal keyed-table contract with an indexer, a key test, removal and a count, and with keys or
 * values returned as lists.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 哈希表接口
    /// </summary>
    public interface IHashtable<TKey, TValue>
    {
        TValue this[TKey key] { get; set; }

        bool ContainsKey(TKey key);

        bool Remove(TKey key);

        int Count { get; }

        List<TKey> EnumKeys();

        List<TValue> EnumValues();
    }
}
