/*
 * Serves as the base for the storage-backed stores. It owns an in-memory NameObjectSet and exposes
 * read-only views of it: count, membership, lookup by name, names and objects. Subclasses change
 * _memoryObjectDb directly and then call FireItemsChangedMessage to notify listeners. The
 * constructor subscribes OnItemsChanged to the class's own event, so a subclass can react to each
 * change by overriding that method.
 */
namespace Ralrarix.Kernel.Storage
{
    using System;
    using System.Collections.Generic;
    using Ralrarix.Database;

    public class PersistObjectDbBase<TObject> where TObject : class, INameObject
    {
        public event EventHandler<OperationEventArgs> ItemsChanged;

        internal void FireItemsChangedMessage()
        {
            EventHelper.FireEvent(this.ItemsChanged, this, new OperationEventArgs(true, ""));
        }

        public PersistObjectDbBase()
        {
            // Attaching here means every FireItemsChangedMessage reaches OnItemsChanged, with no
            // separate subscription needed in subclasses.
            this.ItemsChanged += new System.EventHandler<OperationEventArgs>(this.OnItemsChanged);
        }

        protected virtual void OnItemsChanged(object sender, OperationEventArgs e)
        {
        }

        protected NameObjectSet<TObject> _memoryObjectDb = new NameObjectSet<TObject>();

        /// <summary>
        /// Internal access lets TablePersistObjectDbCallbackWrapper change the set once a database
        /// operation reports success.
        /// </summary>
        internal NameObjectSet<TObject> MemoryObjectDb
        {
            get
            {
                return this._memoryObjectDb;
            }
        }

        public int Count
        {
            get
            {
                return this._memoryObjectDb.Count;
            }
        }

        public bool Contains(string name)
        {
            return this._memoryObjectDb.Contains(name);
        }

        public TObject this[string name]
        {
            get
            {
                return this._memoryObjectDb[name];
            }
        }

        public IEnumerable<string> Names
        {
            get
            {
                return this._memoryObjectDb.Names;
            }
        }

        public IEnumerable<TObject> Objects
        {
            get { return _memoryObjectDb.Objects; }
        }
    }
}
