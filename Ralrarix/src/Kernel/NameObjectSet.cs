/*
 * Keeps named objects in a dictionary keyed by name, so each name appears at most once. Add
 * refuses a duplicate name, Modify overwrites or inserts under whatever key it is given, and the
 * indexer returns null for an unknown name instead of throwing.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 按名称索引的对象集合
    /// </summary>
    public class NameObjectSet<T> where T : class, INameObject
    {
        private Dictionary<string, T> _objects = new Dictionary<string, T>();

        /// <summary>
        /// 添加对象,名称已存在时不添加并返回false
        /// </summary>
        public bool Add(T obj)
        {
            if (_objects.ContainsKey(obj.Name))
            {
                return false;
            }
            // The key is the name read at add time, so renaming the object later does not move its
            // entry and lookups still need the old name.
            _objects.Add(obj.Name, obj);
            return true;
        }

        public bool Remove(string name)
        {
            return _objects.Remove(name);
        }

        /// <summary>
        /// 替换名称对应的对象,名称不存在时添加
        /// </summary>
        public void Modify(string name, T obj)
        {
            // The key is the argument, not obj.Name, so the stored key and the object's own name
            // can differ after this call.
            _objects[name] = obj;
        }

        public void Clear()
        {
            _objects.Clear();
        }

        public int Count
        {
            get { return _objects.Count; }
        }

        public bool Contains(string name)
        {
            return _objects.ContainsKey(name);
        }

        /// <summary>
        /// 名称不存在时返回null
        /// </summary>
        public T this[string name]
        {
            get
            {
                T obj;
                if (_objects.TryGetValue(name, out obj))
                {
                    return obj;
                }
                return null;
            }
        }

        public IEnumerable<string> Names
        {
            get { return _objects.Keys; }
        }

        public IEnumerable<T> Objects
        {
            get { return _objects.Values; }
        }
    }
}
