/*
 * Mirrors objects from an ISimpleStorage store into the base class's in-memory set, one storage
 * entry per object name holding its serialized bytes. Open must be called first, because every
 * method returns without effect while no storage is set. Load decodes each stored entry as UTF-8
 * and deserializes it. The write methods update storage first, then the memory set, then raise
 * ItemsChanged. Everything runs synchronously and no callbacks are taken.
 */
namespace Ralrarix.Kernel.Storage
{
    using System.Collections.Generic;
    using Ralrarix.Database;
    using Ralrarix.Kernel.Helper;

    /// <summary>
    /// 以简单存储的方法存储对象，只支持存储String
    /// </summary>
    public class SimpleStoragePersistObjectDb<TObject> : PersistObjectDbBase<TObject> where TObject : class, INameObject
    {
        /// <summary>
        /// Starts true so the first Load reads storage; Load clears it and nothing sets it again,
        /// so later reloads happen only with isForce.
        /// </summary>
        private bool _isDirty = true;

        public SimpleStoragePersistObjectDb()
        {
        }

        private ISimpleStorage _storage;
        public bool Open(ISimpleStorage storage)
        {
            _storage = storage;
            // The forced load replaces whatever the set held; the method returns true whether or
            // not anything was read.
            Load(true);
            return true;
        }

        private TObject LoadOneObject(string objectString)
        {
            return ObjectSerializeHelper.FromStringTyped<TObject>(objectString);
        }

        public void Load(bool isForce = false)
        {
            if (_storage == null)
            {
                return;
            }
            if (!isForce && !this._isDirty)
            {
                return;
            }
            // The set is emptied before reading, so objects present only in memory are dropped on
            // reload.
            _memoryObjectDb.Clear();
            foreach (string objectName in _storage.EnumDatas())
            {
                byte[] buffer = _storage.ReadData(objectName);
                // Entries whose read returns null are skipped silently and leave no object in
                // memory.
                if (buffer != null)
                {
                    string objectString = EncodingHelper.GetUtf8String(buffer, buffer.Length);
                    TObject nameObject = this.LoadOneObject(objectString);
                    this._memoryObjectDb.Add(nameObject);
                }
            }
            this._isDirty = false;
            FireItemsChangedMessage();
        }

        /// <summary>
        /// Writes to storage before memory, then raises ItemsChanged as Load does.
        /// </summary>
        public void AddObject(TObject nameObject)
        {
            if (_storage == null)
            {
                return;
            }
            if (nameObject == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(nameObject.Name))
            {
                return;
            }
            // An existing name returns without writing, so AddObject never overwrites a stored
            // entry; ModifyObject handles replacement.
            if (Contains(nameObject.Name))
            {
                return;
            }
            byte[] buffer = ObjectSerializeHelper.ToBytes(nameObject);
            _storage.WriteData(nameObject.Name, buffer);
            this._memoryObjectDb.Add(nameObject);
            FireItemsChangedMessage();
        }

        public void RemoveObject(string objectName)
        {
            if (_storage == null)
            {
                return;
            }
            // The name is not checked, so storage removal, memory removal and ItemsChanged all
            // happen even when no such object exists.
            this._storage.Remove(objectName);
            this._memoryObjectDb.Remove(objectName);
            FireItemsChangedMessage();
        }

        public void ModifyObject(TObject nameObject)
        {
            if (_storage == null)
            {
                return;
            }
            if (nameObject == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(nameObject.Name))
            {
                return;
            }
            if (!Contains(nameObject.Name))
            {
                return;
            }
            // The stored bytes change and the set takes the given instance in place of the old one.
            byte[] buffer = ObjectSerializeHelper.ToBytes(nameObject);
            _storage.WriteData(nameObject.Name, buffer);
            this._memoryObjectDb.Remove(nameObject.Name);
            this._memoryObjectDb.Add(nameObject);
            FireItemsChangedMessage();
        }
    }
}
