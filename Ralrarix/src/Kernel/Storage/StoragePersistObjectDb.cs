/*
 * Stores named objects in an IStorage, each data entry paired with a "name.config" entry that
 * records its persist kind, assembly and runtime type. Writes go through CreateObject or
 * SaveObject, which write the data, then the config, then commit. Reads go through the indexer
 * into an ObjectCache that was given this instance as its loader, so a miss lands in
 * LoadObjectFromStorage, which reads the config, rebuilds the instance and loads it according to
 * its kind. Rename and remove touch both entries and evict the cache entry. Most members
 * dereference _storage, so a storage must first come from the constructor or from Load.
 */
namespace Ralrarix.Kernel.Storage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Ralrarix.Kernel.Memory;

    /// <summary>
    /// The record serialized into each "name.config" entry by WriteObjectConfig and read back by
    /// LoadObjectConfig.
    /// </summary>
    public class StoragePersistObjectDbItemConfig
    {
        /// <summary>
        /// Full name of the object's assembly, passed to Assembly.Load when the object is rebuilt.
        /// </summary>
        public string Assembly = "";
        /// <summary>
        /// The runtime type's ToString(). It is used both for CreateInstance on load and for the
        /// same-type check in SaveObject.
        /// </summary>
        public string ObjectType;
        /// <summary>
        /// Kept as an int and cast to and from the PersistType enum on each write and read.
        /// </summary>
        public int PersistType = 0;
    }

    /// <summary>
    /// Keeps each object under its name in an IStorage, with a "name.config" entry beside it
    /// recording the persist kind and type, and reads objects through an ObjectCache.
    /// </summary>
    public class StoragePersistObjectDb<TObject> : IStorageRoot, IObjectLoader<string, TObject>, IStoragePersist where TObject: class
    {
        /// <summary>
        /// Root holding both the data and the config entries. It stays null after the parameterless
        /// constructor until Load assigns it.
        /// </summary>
        private IStorage _storage;

        public StoragePersistObjectDb()
        {
            // The cache takes this instance as its IObjectLoader, so its loads come back into
            // LoadObject below.
            this._objectCache = new ObjectCache<string, TObject>(this);
        }

        public StoragePersistObjectDb(IStorage storage)
        {
            this._objectCache = new ObjectCache<string, TObject>(this);
            this._storage = storage;
        }

        public virtual int Count
        {
            get
            {
                // Builds the full name list on every call, so this costs a storage enumeration.
                return new List<string>(this.EnumNames()).Count;
            }
        }

        /// <summary>
        /// Names come from config entries, not data entries: "roads.config" yields "roads", and
        /// "a.b.config" yields "a.b" because only the last extension is stripped.
        /// </summary>
        public virtual IEnumerable<string> EnumNames()
        {
            List<string> list = new List<string>();
            foreach (string str in this._storage.EnumDatas())
            {
                // Only names with a config entry count; IndexOf > 0 also skips a name that starts
                // with ".config".
                if (str.IndexOf(".config") > 0)
                {
                    // Any name containing ".config" past its first character is listed, so an
                    // entry named "x.configs" also yields "x".
                    list.Add(Path.GetFileNameWithoutExtension(str));
                }
            }
            return list;
        }

        /// <summary>
        /// Goes through the cache; what it loads is the result of LoadObjectFromStorage, which is
        /// null for an unknown name or a failed load.
        /// </summary>
        public virtual TObject this[string name]
        {
            get
            {
                return this._objectCache.AccessObject(name, true);
            }
        }

        /// <summary>
        /// Forwarded unchanged to the cache, which owns the limit.
        /// </summary>
        public virtual int CacheCapacity
        {
            get
            {
                return this._objectCache.Capacity;
            }
            set
            {
                this._objectCache.Capacity = value;
            }
        }

        /// <summary>
        /// Checks only the data entry, so a name whose config is missing still counts here even
        /// though EnumNames leaves it out.
        /// </summary>
        public virtual bool ContainsObject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return this._storage.Contains(name);
        }

        /// <summary>
        /// Returns false, never throws: read-only storage, a null object, a name already present,
        /// or any failure in creating or saving.
        /// </summary>
        public virtual bool CreateObject(string name, TObject obj)
        {
            if (this._storage.IsReadOnly)
            {
                return false;
            }
            if (obj == null)
            {
                return false;
            }
            if (this.ContainsObject(name))
            {
                return false;
            }
            try
            {
                // The child storage is opened before the data is written, and nothing here removes
                // it if the save that follows returns false.
                this.CreateObjectStorage(name, obj);
                return this.SaveObjectToStorage(name, obj);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On any failure, including storage that is read-only or a name that is already taken,
        /// this returns null rather than throwing.
        /// </summary>
        public virtual TObject CreateObject(string name, Type objectType)
        {
            try
            {
                // The type needs a public parameterless constructor; if the instance is not a
                // TObject it is null and the create fails.
                TObject obj = objectType.Assembly.CreateInstance(objectType.ToString()) as TObject;
                // Reuses the other overload, so it applies the same read-only, null and
                // duplicate-name checks.
                if (this.CreateObject(name, obj))
                {
                    return obj;
                }
                return default(TObject);
            }
            catch
            {
                return default(TObject);
            }
        }

        /// <summary>
        /// Unlike CreateObject, a new name does not pass through CreateObjectStorage, so no child
        /// storage is opened here.
        /// </summary>
        public virtual bool SaveObject(string name, TObject obj)
        {
            if (this._storage.IsReadOnly)
            {
                return false;
            }
            if (obj == null)
            {
                return false;
            }
            // An existing object may only be overwritten by one of the same runtime type and
            // persist kind as its config records.
            bool exists = this.ContainsObject(name);
            try
            {
                if (exists)
                {
                    string assemblyName;
                    string typeName;
                    PersistType persistType;
                    // A missing config gives typeName "", which never equals a type name, so an
                    // existing entry without a config cannot be overwritten.
                    this.LoadObjectConfig(name, out persistType, out assemblyName, out typeName);
                    if (typeName != obj.GetType().ToString())
                    {
                        return false;
                    }
                    if (persistType != this.GetPersistType(obj))
                    {
                        return false;
                    }
                }
                // The same path writes the data and rewrites the config, so a successful save also
                // refreshes the recorded assembly.
                return this.SaveObjectToStorage(name, obj);
            }
            catch
            {
                return false;
            }
        }

        public virtual bool RemoveObject(string name)
        {
            if (this._storage.IsReadOnly)
            {
                return false;
            }
            try
            {
                // Config goes first, so a failure after it leaves data with no config, which
                // EnumNames no longer lists.
                this._storage.Remove(this.GetConfigName(name));
                this._storage.Remove(name);
                // The flag is set only around the cache eviction.
                this._isDeleteingRelease = true;
                this._objectCache.RemoveObject(name);
                this._isDeleteingRelease = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when newName equals oldName, before the read-only and existence checks run.
        /// A null newName is refused.
        /// </summary>
        public virtual bool RenameObject(string oldName, string newName)
        {
            if (newName == null)
            {
                return false;
            }
            if (oldName == newName)
            {
                return true;
            }
            if (this._storage.IsReadOnly)
            {
                return false;
            }
            if (!this.ContainsObject(oldName))
            {
                return false;
            }
            try
            {
                // If the config rename fails after the data rename succeeded, the data sits under
                // the new name with its config under the old one.
                if (!this._storage.Rename(oldName, newName))
                {
                    return false;
                }
                if (!this._storage.Rename(this.GetConfigName(oldName), this.GetConfigName(newName)))
                {
                    return false;
                }
                // The old name is evicted so the cache cannot keep handing out the object under a
                // name that no longer exists.
                this._objectCache.RemoveObject(oldName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// For example, "roads" maps to "roads.config".
        /// </summary>
        private string GetConfigName(string name)
        {
            return (name + ".config");
        }

        /// <summary>
        /// Records the kind chosen by GetPersistType together with the runtime type's assembly and
        /// name. Loading depends on these values to rebuild the object.
        /// </summary>
        private void WriteObjectConfig(string name, TObject obj)
        {
            StoragePersistObjectDbItemConfig config = new StoragePersistObjectDbItemConfig
            {
                PersistType = (int)this.GetPersistType(obj),
                Assembly = obj.GetType().Assembly.FullName,
                ObjectType = obj.GetType().ToString()
            };
            this._storage.WriteData(this.GetConfigName(name), ObjectSerializeHelper.ToBytes(config));
        }

        private void LoadObjectConfig(string name, out PersistType persistType, out string assemblyName, out string type)
        {
            // These defaults stand when the config is absent or deserializes to null. The Null
            // kind then falls to the default branch of LoadObjectFromStorage, which deserializes
            // the data entry directly.
            persistType = PersistType.Null;
            assemblyName = "";
            type = "";
            byte[] buffer = this._storage.ReadData(this.GetConfigName(name));
            if (buffer != null)
            {
                StoragePersistObjectDbItemConfig config = ObjectSerializeHelper.FromBytes<StoragePersistObjectDbItemConfig>(buffer);
                if (config != null)
                {
                    persistType = (PersistType)config.PersistType;
                    assemblyName = config.Assembly;
                    type = config.ObjectType;
                }
            }
        }

        /// <summary>
        /// Checked in this order, so an object with several persist interfaces gets the first
        /// match; anything else is stored as Xml.
        /// </summary>
        private PersistType GetPersistType(TObject obj)
        {
            if (obj is IStoragePersist)
            {
                return PersistType.Storage;
            }
            if (obj is ISimpleStoragePersist)
            {
                return PersistType.SimpleStorage;
            }
            if (obj is IBinaryPersist)
            {
                return PersistType.Binary;
            }
            return PersistType.Xml;
        }

        /// <summary>
        /// Storage and SimpleStorage objects get a child storage of the same name; Binary and Xml
        /// need none.
        /// </summary>
        private void CreateObjectStorage(string name, TObject obj)
        {
            PersistType persitType = this.GetPersistType(obj);
            if (persitType != PersistType.SimpleStorage)
            {
                if (persitType == PersistType.Storage)
                {
                    IStoragePersist persist = (IStoragePersist)obj;
                    // Opens a child storage under the same name as the object, and the object
                    // writes its own content into it.
                    IStorage storage = this._storage.OpenStorage(name, true);
                    persist.Save(storage);
                }
            }
            else
            {
                ISimpleStoragePersist simplePersist = (ISimpleStoragePersist)obj;
                StorageSimpleStorage simpleStorage = new StorageSimpleStorage(this._storage.OpenStorage(name, true));
                simplePersist.Save(simpleStorage);
            }
        }

        /// <summary>
        /// Any exception gives false. If it is thrown before WriteObjectConfig, neither the config
        /// write nor the commit happens in this call.
        /// </summary>
        private bool SaveObjectToStorage(string name, TObject obj)
        {
            try
            {
                PersistType persitType = this.GetPersistType(obj);
                switch (persitType)
                {
                    case PersistType.Storage:
                        {
                            IStoragePersist persist = (IStoragePersist)obj;
                            persist.Save(null);
                            break;
                        }
                    case PersistType.SimpleStorage:
                        {
                            ISimpleStoragePersist simplePersist = (ISimpleStoragePersist)obj;
                            simplePersist.Save(null);
                            break;
                        }
                    case PersistType.Binary:
                        {
                            IBinaryPersist binaryPersist = (IBinaryPersist)obj;
                            // The object writes itself through GeoBinaryWriter into memory, and
                            // the bytes are stored as one data entry under the name.
                            MemoryStream memoryStream = new MemoryStream();
                            GeoBinaryWriter writer = new GeoBinaryWriter(memoryStream);
                            binaryPersist.Save(writer);
                            memoryStream.Flush();
                            // The buffer is copied out after Flush, so it contains everything the
                            // writer produced.
                            this._storage.WriteData(name, memoryStream.ToArray());
                            memoryStream.Close();
                            break;
                        }
                    case PersistType.Xml:
                        this._storage.WriteData(name, ObjectSerializeHelper.ToBytes(obj));
                        break;
                }
                // The config is written after the data and both are committed together.
                this.WriteObjectConfig(name, obj);
                this._storage.Commit();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A load failure becomes null, so the caller can return null instead of throwing.
        /// </summary>
        private Assembly LoadAssembly(string assemblyName)
        {
            try
            {
                return Assembly.Load(assemblyName);
            }
            catch
            {
                return null;
            }
        }

        private TObject LoadObjectFromStorage(string name)
        {
            try
            {
                // An unknown name gives null without reading any config.
                if (!this.ContainsObject(name))
                {
                    return default(TObject);
                }
                string assemblyName;
                string typeName;
                PersistType persistType;
                this.LoadObjectConfig(name, out persistType, out assemblyName, out typeName);
                TObject obj = default(TObject);
                // Storage and Binary kinds rebuild the object from the recorded assembly and type.
                if ((persistType == PersistType.Storage) || (persistType == PersistType.SimpleStorage) || (persistType == PersistType.Binary))
                {
                    if ((assemblyName == null) || (typeName == null))
                    {
                        return default(TObject);
                    }
                    Assembly assembly = this.LoadAssembly(assemblyName);
                    if (assembly == null)
                    {
                        return default(TObject);
                    }
                    // Needs the recorded type name to resolve in the loaded assembly through a
                    // public parameterless constructor. The result is null if the type is missing
                    // or is not a TObject.
                    obj = assembly.CreateInstance(typeName) as TObject;
                    if (obj == null)
                    {
                        return default(TObject);
                    }
                }
                switch (persistType)
                {
                    case PersistType.Storage:
                        {
                            IStoragePersist persist = (IStoragePersist)obj;
                            // Opened without create, so the object reads from the child storage
                            // that CreateObjectStorage made.
                            IStorage storage = this._storage.OpenStorage(name, false);
                            persist.Load(storage);
                            break;
                        }
                    case PersistType.SimpleStorage:
                        {
                            ISimpleStoragePersist simplePersist = (ISimpleStoragePersist)obj;
                            StorageSimpleStorage simpleStorage = new StorageSimpleStorage(this._storage.OpenStorage(name, false));
                            simplePersist.Load(simpleStorage);
                            break;
                        }
                    case PersistType.Binary:
                        {
                            IBinaryPersist binaryPersist = (IBinaryPersist)obj;
                            // If the data entry is missing, the fresh instance is returned without
                            // its state loaded.
                            byte[] buffer = this._storage.ReadData(name);
                            if (buffer != null)
                            {
                                Stream stream = StorageHelper.ByteToStream(buffer);
                                GeoBinaryReader reader = new GeoBinaryReader(stream);
                                binaryPersist.Load(reader);
                                stream.Close();
                            }
                            break;
                        }
                    // Xml and any unknown kind are deserialized directly from the data entry.
                    default:
                        {
                            byte[] buffer = this._storage.ReadData(name);
                            if (buffer != null)
                            {
                                // Here obj is replaced outright, since no instance was created for
                                // this kind.
                                obj = ObjectSerializeHelper.FromBytes<TObject>(buffer);
                            }
                            break;
                        }
                }
                return obj;
            }
            catch
            {
                // Any exception becomes null, and that null is what the cache and indexer hand
                // back.
                return default(TObject);
            }
        }

        #region IStorageRoot 成员

        public bool IsReadOnly
        {
            get { return this._storage.IsReadOnly; }
        }

        /// <summary>
        /// Forwards straight to the storage. Every successful save already commits on its own.
        /// </summary>
        public void Commit()
        {
            this._storage.Commit();
        }

        /// <summary>
        /// Does nothing, so neither the storage nor the cache is emptied.
        /// </summary>
        public void Clear()
        {
        }

        #endregion

        #region IStoragePersist 成员

        /// <summary>
        /// Loading only rebinds to the given storage; objects are read lazily through the cache.
        /// </summary>
        public void Load(IStorage storage)
        {
            // The cache is not cleared here, so objects already cached from a previous storage are
            // still returned by name.
            this._storage = storage;  
        }

        public void Save(IStorage storage)
        {
            // The argument is ignored, and only the storage already bound is committed.
            this.Commit();
        }

        #endregion

        #region IObjectLoader<string,TObject> 成员

        TObject IObjectLoader<string, TObject>.LoadObject(string key)
        {
            // The cache's load callback: a miss on key runs the full config lookup and rebuild.
            return this.LoadObjectFromStorage(key);
        }

        /// <summary>
        /// Empty, so an object leaving the cache is not written back. Changes must be saved through
        /// SaveObject.
        /// </summary>
        void IObjectLoader<string, TObject>.ReleaseObject(string key, TObject obj)
        {
        }

        #endregion

        /// <summary>
        /// Created in both constructors, and the indexer, CacheCapacity, RemoveObject and
        /// RenameObject all rely on it.
        /// </summary>
        private ObjectCache<string, TObject> _objectCache;
        private bool _isDeleteingRelease;
    }
}
