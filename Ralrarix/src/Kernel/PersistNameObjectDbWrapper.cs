/*
 * Forwards each store operation to an inner store assigned through Db, and re-raises that store's
 * ItemsChanged as its own. While Db is null, the wrapper acts as an empty store. Count returns 0
 * and Names an empty list; Contains, Modify, Remove and Rename return false; the indexer and
 * Create return null; Clear, Load and Save do nothing. Callers can therefore use it before a
 * backing store is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带事件通知的带名称持久对象数据库
    /// </summary>
    /// <typeparam name="TObject"></typeparam>
    public class PersistNameObjectDbWrapper<TObject> : IPersistNameObjectDb<TObject>, INameObjectBinder<TObject> where TObject : class, Kernel.INameObject
    {
        private IPersistNameObjectDb<TObject> _db;
        /// <summary>
        /// Raised with the inner store's sender rather than this wrapper, so handlers see the store
        /// that changed.
        /// </summary>
        public event EventHandler<EventArgs> ItemsChanged;
        public PersistNameObjectDbWrapper()
        {
            
        }

        public IPersistNameObjectDb<TObject> Db
        {
            get
            {
                return _db;
            }
            set
            {
                // Assigning null stores null and subscribes to nothing.
                _db = value;
                if (_db != null)
                {
                    _db.ItemsChanged += _db_ItemsChanged;
                }
            }
        }

        void _db_ItemsChanged(object sender, EventArgs e)
        {
            EventHelper.FireEvent<EventArgs>(ItemsChanged, sender, e);
        }

        public int Count
        {
            get
            {
                if (_db != null)
                {
                    return _db.Count;
                }
                return 0;
            }
        }
        public IEnumerable<string> Names
        {
            get
            {
                if (_db != null)
                {
                    return _db.Names;
                }
                // Returns a fresh empty list on each call, so callers can enumerate without a null
                // check.
                return new List<string>();
            }
        }

        public bool Contains(string name)
        {
            return _db != null && _db.Contains(name);
        }

        /// <summary>
        /// Returns null when there is no store; with a store, the result for an unknown name is
        /// whatever the inner store returns.
        /// </summary>
        public TObject this[string name]
        {
            get
            {
                if (_db != null)
                {
                    return _db[name];
                }
                return null;
            }
        }

        public TObject Create(string name, object param)
        {
            if (_db != null)
            {
                return _db.Create(name, param);
            }
            return null;
        }

        public bool Modify(TObject obj)
        {
            return _db != null && _db.Modify(obj);
        }

        public bool Remove(string name)
        {
            return _db != null && _db.Remove(name);
        }

        public bool Rename(string oldName, string newName)
        {
            return _db != null && _db.Rename(oldName, newName);
        }

        public void Clear()
        {
            if (_db != null)
            {
                _db.Clear();
            }
        }

        public void Load()
        {
            if (_db != null)
            {
                _db.Load();
            }
        }

        public void Save()
        {
            if (_db != null)
            {
                _db.Save();
            }
        }
    }
    
}
