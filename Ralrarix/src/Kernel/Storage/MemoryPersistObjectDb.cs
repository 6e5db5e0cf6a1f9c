/*
 * Keeps named objects only in memory while implementing the same ITablePersistNameObjectManager
 * interface as the table-backed store. Objects live both in the inherited NameObjectSet, which
 * does lookups by name, and in the _objects list, which add and remove keep in step with it.
 * Callbacks run synchronously with a success result, and only when the operation succeeds. Null or
 * nameless input returns without calling the callback. Load reads nothing; it only raises
 * ItemsChanged.
 */
namespace Ralrarix.Kernel.Storage
{
    using System;
    using System.Collections.Generic;
    using Ralrarix.Database;
    using Ralrarix.Kernel.Helper;


    /// <summary>
    /// 这个类可以作为服务器端的Object存储服务
    /// </summary>
    public class MemoryPersistObjectDb<TObject> : NameObjectSet<TObject>, ITablePersistNameObjectManager<TObject> where TObject :class, INameObject
    {
        /// <summary>
        /// After InitData with a non-null list, this field holds that same list object, so later
        /// adds and removes also change the caller's list.
        /// </summary>
        private List<TObject> _objects = new List<TObject>();

        public MemoryPersistObjectDb()
        {
        }

        public void InitData(List<TObject> objects)
        {
            // Clear empties the set before re-adding, so objects from a previous InitData do not
            // survive.
            Clear();
            _objects = new List<TObject>();
            if (objects != null)
            {
                foreach (TObject database in objects)
                {
                    Add(database);
                }
                // The caller's list is kept as is rather than copied, so it still holds items the
                // set's Add refused.
                _objects = objects;
            }
            // Listeners are told once the set is rebuilt; with null input the set and the list end
            // up empty.
            Load(false);
        }

        public event EventHandler<OperationEventArgs> ItemsChanged;

        public void Load(bool isForce = false)
        {
            EventHelper.FireEvent(ItemsChanged, this, new OperationEventArgs(true, ""));
        }

        public void AddObject(TObject nameObject, EventHandler<OperationEventArgs> callback, DataRowEdit otherAttrs = null)
        {
            if (nameObject == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(nameObject.Name))
            {
                return;
            }
            // The object is appended to _objects and the callback runs only when the set's Add
            // returns true; otherwise nothing is reported.
            if (this.Add(nameObject))
            {
                _objects.Add(nameObject);
                if (callback != null)
                {
                    callback(this, new OperationEventArgs(true, ""));
                }
            }
        }

        public void RemoveObject(string objectName, EventHandler<OperationEventArgs> callback, string additionalSqlWhere = "")
        {
            TObject item = this[objectName];
            if (item == null)
            {
                return;
            }
            // The list entry is removed first; the callback then depends only on whether the set's
            // Remove returns true.
            _objects.Remove(item);
            if (this.Remove(objectName) && (callback != null))
            {
                callback(this, new OperationEventArgs(true, ""));
            }
        }

        public void ModifyObject(TObject nameObject, EventHandler<OperationEventArgs> callback, DataRowEdit otherAttrs = null)
        {
            if (nameObject == null)
            {
                return;
            }
            string name = nameObject.Name;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // Nothing is stored here: the given instance is not swapped into the set, and the call
            // only confirms that the name exists before reporting success.
            if (this[name] == null)
            {
                return;
            }
            if (callback != null)
            {
                callback(this, new OperationEventArgs(true, ""));
            }
        }
    }
}
