/*
 * Contract for a name-keyed object store. It offers lookup by name, creation from a name and a
 * parameter, and modify, remove, rename and clear. Load and Save are explicit calls, and an
 * ItemsChanged event reports collection changes. The mutating members return bool to report
 * success.
 */
using System;
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带名称的持久对象数据库
    /// </summary>
    public interface IPersistNameObjectDb<T>
    {
        /// <summary>
        /// 对象集合变化事件
        /// </summary>
        event EventHandler<EventArgs> ItemsChanged;

        int Count { get; }

        IEnumerable<string> Names { get; }

        bool Contains(string name);

        T this[string name] { get; }

        /// <summary>
        /// 按名称和参数创建一个对象
        /// </summary>
        T Create(string name, object param);

        bool Modify(T obj);

        bool Remove(string name);

        bool Rename(string oldName, string newName);

        void Clear();

        void Load();

        void Save();
    }
}
