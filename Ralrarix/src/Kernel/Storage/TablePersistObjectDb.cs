/*
 * Stores named objects as rows in a database table shaped by TablePersistNameObjectDbSchema and
 * mirrors them in the base class's in-memory set. Each write starts an asynchronous row operation
 * and passes a TablePersistObjectDbCallbackWrapper as its completion. The memory set changes only
 * when that completion reports success, after which ItemsChanged fires and the caller's callback
 * runs. Until then, lookups show the old contents, and the Contains checks in AddObject and
 * ModifyObject test that view. Load queries all rows and rebuilds the set from the OBJECT column.
 */
namespace Ralrarix.Kernel.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Ralrarix.Database;
    using Ralrarix.Kernel.Helper;

    /// <summary>
    /// Captures the store, the kind of operation and the object at call time, so the matching
    /// memory change can be applied when the database answers.
    /// </summary>
    internal class TablePersistObjectDbCallbackWrapper<TObject> where TObject : class, INameObject
    {
        private TablePersistObjectDb<TObject> _db;
        TablePersistObjectDbOperType _operType;
        TObject _nameObject;
        System.EventHandler<OperationEventArgs> _outterCallback;

        public TablePersistObjectDbCallbackWrapper(
            TablePersistObjectDb<TObject> db, 
            TablePersistObjectDbOperType operType,
            TObject nameObject, 
            System.EventHandler<OperationEventArgs> outterCallback)
        {
            this._db = db;
            this._operType = operType;
            this._nameObject = nameObject;
            this._outterCallback = outterCallback;
        }

        public void Callback(object sender, OperationEventArgs e)
        {
            if (e.Success)
            {
                switch (this._operType)
                {
                    case TablePersistObjectDbOperType.Add:
                        this._db.MemoryObjectDb.Add(this._nameObject);
                        break;
                    case TablePersistObjectDbOperType.Delete:
                        // For a delete, the object was looked up from memory at call time and is
                        // null if the name was not loaded; then the memory set is left alone but
                        // ItemsChanged still fires.
                        if (this._nameObject != null)
                        {
                            this._db.MemoryObjectDb.Remove(this._nameObject.Name);
                        }
                        break;
                    case TablePersistObjectDbOperType.Modify:
                        // Replaces the set's entry under the same name with the instance passed to
                        // ModifyObject.
                        this._db.MemoryObjectDb.Modify(this._nameObject.Name, this._nameObject);
                        break;
                }
                this._db.FireItemsChangedMessage();
            }
            // The caller's callback runs on failure as well, with the database's own sender and
            // arguments, after any memory update.
            if (this._outterCallback != null)
            {
                this._outterCallback(sender, e);
            }
        }
    }

    public class TablePersistObjectDb<TObject> : PersistObjectDbBase<TObject>, ITablePersistNameObjectManager<TObject> where TObject : class, INameObject
    {
        /// <summary>
        /// Starts true and is cleared only when a query returns at least one row, so while the
        /// table is empty each non-forced Load queries again.
        /// </summary>
        private bool _isDirty = true;
        private IDatabaseAsync _dbService;
        public IDatabaseAsync DbService
        {
            get
            {
                return this._dbService;
            }
        }
        private string _tableName;
        public string TableName
        {
            get
            {
                return this._tableName;
            }
        }

        public TablePersistObjectDb(IDatabaseAsync dbService, string tableName)
        {
            this._dbService = dbService;
            this._tableName = tableName;
        }

        private TObject LoadOneObject(string objectString)
        {
            return ObjectSerializeHelper.FromStringTyped<TObject>(objectString);
        }

        public void Load(bool isForce = false)
        {
            if (!isForce && !this._isDirty)
            {
                return;
            }

            string sqlWhere = SqlStringHelper.Select(this._tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue);
            // QueryAsync returns at once; the set is refilled later, in service_QueryCompleted.
            _dbService.QueryAsync(this._tableName, sqlWhere, (sender, e) => 
            {
                service_QueryCompleted(sender, e);
            });
        }

        private void service_QueryCompleted(object sender, TypedEventArgs<MemoryDataTable> e)
        {
            // With a null or empty result the set keeps its previous contents, no event fires and
            // _isDirty is unchanged.
            if ((e.Result != null) && (e.Result.Rows.Count > 0))
            {
                this._memoryObjectDb.Clear();
                foreach (DataRowEdit row in e.Result.Rows)
                {
                    // The literal column name matches TablePersistNameObjectDbSchema.ObjectField.
                    string objectString = ConvertHelper.ToSafeString(row["OBJECT"]);
                    TObject nameObject = this.LoadOneObject(objectString);
                    this._memoryObjectDb.Add(nameObject);
                }
                this._isDirty = false;
                FireItemsChangedMessage();
            }
        }

        private DataRowEdit ToDataRow(TObject nameObject, DataRowEdit otherAttrs)
        {
            DataRowEdit dataRow = DataRowEdit.CreateFromFieldSchemas(TablePersistNameObjectDbSchema.FieldSchemas);
            // otherAttrs is copied first, and NAME and OBJECT are written afterwards, so they
            // override any same-named values in otherAttrs.
            dataRow.SetValues(otherAttrs);
            dataRow["NAME"] = nameObject.Name;
            dataRow["OBJECT"] = ObjectSerializeHelper.ToString(nameObject);
            return dataRow;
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
            // A name already in memory returns without calling the callback.
            if (Contains(nameObject.Name))
            {
                return;
            }
            DataRowEdit dataRow = this.ToDataRow(nameObject, otherAttrs);
            TablePersistObjectDbCallbackWrapper<TObject> callbackWrapper = new TablePersistObjectDbCallbackWrapper<TObject>(this, 
                TablePersistObjectDbOperType.Add, nameObject, callback);
            this._dbService.AddRowAsync(
                this._tableName, 
                dataRow, 
                (sender, e) => 
                {
                    callbackWrapper.Callback(sender, e);
                });
        }

        public void RemoveObject(string objectName, EventHandler<OperationEventArgs> callback, string additionalSqlWhere = "")
        {
            // The object name is not validated here; the filter matches NAME, and any extra
            // condition is ANDed onto it.
            string nameWhere = SqlStringHelper.WhereFieldEqual(TablePersistNameObjectDbSchema.NameField, objectName, true);
            if (!string.IsNullOrEmpty(additionalSqlWhere))
            {
                nameWhere = SqlStringHelper.WhereCombineAnd(nameWhere, additionalSqlWhere);
            }
            // The object is taken from memory now, so a name that is not loaded gives null and the
            // later memory removal is skipped.
            TablePersistObjectDbCallbackWrapper<TObject> callbackWrapper = new TablePersistObjectDbCallbackWrapper<TObject>(this, 
                TablePersistObjectDbOperType.Delete, this._memoryObjectDb[objectName], callback);
            this._dbService.RemoveRowAsync(
                this._tableName, 
                nameWhere, 
                (sender, e) =>
                {
                    callbackWrapper.Callback(sender, e);
                });
        }

        public void ModifyObject(TObject nameObject, EventHandler<OperationEventArgs> callback, DataRowEdit otherAttrs = null)
        {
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
            DataRowEdit dataRow = this.ToDataRow(nameObject, otherAttrs);
            // The row is selected by NAME, and the new row data sets NAME to the same value, so
            // the object keeps its key.
            string where = SqlStringHelper.WhereFieldEqual(
                TablePersistNameObjectDbSchema.NameField,
                nameObject.Name,
                true);
            TablePersistObjectDbCallbackWrapper<TObject> callbackWrapper = new TablePersistObjectDbCallbackWrapper<TObject>(this,
                TablePersistObjectDbOperType.Modify, nameObject, callback);
            this._dbService.ModifyRowAsync(
                this._tableName,
                where,
                dataRow,
                (sender, e) =>
                {
                    callbackWrapper.Callback(sender, e);
                });
        }
    }

    /// <summary>
    /// Holds a type name, assembly name and string payload, all starting as empty strings.
    /// </summary>
    public class ObjectXmlPersistData
    {
        public string Type = "";
        public string Assembly = "";
        public string Data = "";
    }

    /// <summary>
    /// Adds ClassName to the same fields and keeps Data as an untyped object, which starts null.
    /// </summary>
    public class ObjectJsonPersistData
    {
        public string Type = "";
        public string Assembly = "";
        public string ClassName = "";
        public object Data;
    }
}
