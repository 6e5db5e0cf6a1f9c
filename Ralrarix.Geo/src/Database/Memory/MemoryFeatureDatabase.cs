/*
 * An in-memory database that holds feature tables next to plain int-keyed tables and also serves
 * as its own feature-storage factory. CreateFeatureStorage builds a main table, which may get a
 * delete-tag field and log tables. For an attribute binding it also records the names of the
 * attribute tables on the main table, so that DropFeatureStorage can remove them later.
 * GetFeatureStorage wraps a stored table according to the LogType set at creation, so the log mode
 * chosen then decides which wrapper callers receive. SaveToPerist and LoadFromPersist convert all
 * tables to and from a MemoryDatabase_Persist snapshot, and rewrap feature tables on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ralrarix.GeoData;
using Ralrarix.Database;
using Ralrarix.Database.Memory;
using Ralrarix.Kernel.Log;
using Ralrarix.GeoData.Log;
using Ralrarix.Kernel;

namespace Ralrarix.Database.Memory
{
    public class MemoryFeatureDatabase : MemoryDatabaseService, 
        IFeatureStorageFactory, IFeatureDatabase
    {
        /// <summary>
        /// Set only by the constructor. SaveToPerist copies it into the snapshot, but
        /// LoadFromPersist does not read it back.
        /// </summary>
        public readonly string Name;

        public MemoryFeatureDatabase(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Each table from EnumTables becomes one MemoryTable_Persist, in the same order. isForJson
        /// is passed unchanged to MemoryTablePersistHelper.CreateBackupTable.
        /// </summary>
        public MemoryDatabase_Persist SaveToPerist(bool isForJson)
        {
            MemoryDatabase_Persist persist = new MemoryDatabase_Persist();

            persist.Name = this.Name;

            List<IntKeyMemoryTable> tables = this.EnumTables();

            List<MemoryTable_Persist> tableInfos = new List<MemoryTable_Persist>();

            foreach (IntKeyMemoryTable tbl in tables)
            {
                MemoryTable_Persist tableInfo = MemoryTablePersistHelper.CreateBackupTable(tbl, isForJson);
                tableInfos.Add(tableInfo);
            }

            persist.Tables = tableInfos.ToArray();

            return persist;
        }

        /// <summary>
        /// Returns false only for a null snapshot. Tables typed FeatureStorage are wrapped in a
        /// MemoryFeatureStorage bound to this database, so the casts in IsFeatureStorageExists and
        /// GetFeatureStorage still succeed after a load. The whole rebuilt list goes to
        /// LoadFromStorage in a single call.
        /// </summary>
        public bool LoadFromPersist(MemoryDatabase_Persist persist)
        {
            if (persist != null)
            {
                List<IntKeyMemoryTable> tables = new List<IntKeyMemoryTable>();

                foreach (MemoryTable_Persist one in persist.Tables)
                {
                    IntKeyMemoryTable memTable = MemoryTablePersistHelper.CreateTable(one);
                    if (one.Type == MemoryTableType.FeatureStorage)
                    {
                        tables.Add(new MemoryFeatureStorage(this, memTable));
                    }
                    else
                    {
                        tables.Add(memTable);
                    }
                }

                this.LoadFromStorage(tables);

                return true;
            }

            return false;
        }

        /// <summary>
        /// add内置表
        /// </summary>
        private MemoryFeatureStorage CreateSpatialTableInner(string tableName, string attrFieldNameSchemaString)
        {
            // An existing name yields null, so a table is never replaced. Both
            // CreateFeatureStorage overloads turn this null into false.
            IntKeyMemoryTable table = this.GetTable(tableName);
            if (table != null)
            {
                return null;
            }

            MemoryFeatureStorage newFeatureTable = new MemoryFeatureStorage(this, tableName, attrFieldNameSchemaString);
            // The new table is returned only if AddTableDirect accepts it. Otherwise null is
            // returned, as for a taken name.
            if (this.AddTableDirect(newFeatureTable))
            {
                return newFeatureTable;
            }

            return null;
        }

        #region IFeatureStorageFactory 成员

        /// <summary>
        /// Dropping a name that does not exist counts as success. Sub-tables are dropped first,
        /// each with its own log tables when the main table is logged. Then the main table's log
        /// tables are dropped, and the result is that of dropping the main table itself.
        /// </summary>
        public bool DropFeatureStorage(string tableName)
        {
            IntKeyMemoryTable tbl = this.GetTable(tableName);
            if (tbl == null)
            {
                return true;
            }

            // Read once before anything is dropped, because the same log setting decides log-table
            // removal for every sub-table and for the main table.
            bool hasLog = tbl.LogType != MemoryTableLogType.None;

            foreach (string subTableName in tbl.SubTables)
            {
                this.DropTable(subTableName);

                if (hasLog)
                {
                    TableLogSchema.DropLogTables(this, subTableName);
                }
            }

            if (hasLog)
            {
                TableLogSchema.DropLogTables(this, tableName);
            }

            return this.DropTable(tableName);
        }

        /// <summary>
        /// True only when the table exists and is a MemoryFeatureStorage. A plain memory table with
        /// that name gives false.
        /// </summary>
        public bool IsFeatureStorageExists(string tableName)
        {
            IntKeyMemoryTable tbl = this.GetTable(tableName);
            if (tbl == null)
            {
                return false;
            }

            if (tbl as MemoryFeatureStorage != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 附加记录日志处理字段
        /// </summary>
        private string AppendDeleteTagFields(string attrFieldNameSchemaString)
        {
            // Example: "name string" becomes "name string, log_deltag int ". Null or empty input
            // yields just the delete-tag field, so no leading comma appears.
            string deleteTagField = "log_deltag int ";

            if (string.IsNullOrEmpty(attrFieldNameSchemaString))
            {
                return deleteTagField;
            }

            return attrFieldNameSchemaString + ", " + deleteTagField ;
        }

        /// <summary>
        /// 创建
        /// </summary>
        public bool CreateFeatureStorage(string tableName, string attrFieldNameSchemaString, bool enableLog)
        {
            // The field is appended before the table is built, so a logged table carries it from
            // the start.
            if (enableLog)
            {
                attrFieldNameSchemaString = AppendDeleteTagFields(attrFieldNameSchemaString);
            }

            // At this point nothing else has been created, so a false return leaves no log tables
            // behind.
            MemoryFeatureStorage featureTable = CreateSpatialTableInner(tableName, attrFieldNameSchemaString);
            if (featureTable == null)
            {
                return false;
            }

            if (enableLog)
            {
                TableLogSchema.CreateLogTables(this, tableName, 
                    "ATTR_GEONO");

                // GetFeatureStorage reads this value later to return a LogFeatureStorage wrapper
                // for this table.
                featureTable.LogType = MemoryTableLogType.LogFeatureStorage;

                LogFeatureStorage logstorage = new LogFeatureStorage(featureTable, this);
            }

            return true;
        }

        /// <summary>
        /// 创建
        /// </summary>
        public bool CreateFeatureStorage(string tableName, IFeatureAttrTableBinding attrTableBinding, bool enableLog)
        {
            // This overload starts with no attribute fields. With logging on, the main table's
            // schema is only the delete-tag field.
            string attrFieldNameSchemaString = "";

            if (enableLog)
            {
                attrFieldNameSchemaString = AppendDeleteTagFields(attrFieldNameSchemaString);
            }

            // 创建主表
            MemoryFeatureStorage featureTable = CreateSpatialTableInner(tableName, attrFieldNameSchemaString);
            if (featureTable == null)
            {
                return false;
            }

            if (enableLog)
            {
                TableLogSchema.CreateLogTables(this, tableName, 
                    "ATTR_GEONO");

                // LogSubTable makes GetFeatureStorage always return a MultiLogFeatureStorage for
                // this table, whether or not a binding is passed then.
                featureTable.LogType = MemoryTableLogType.LogSubTable;
            }

            if (attrTableBinding != null)
            {
                // 创建附表
                MultiLogFeatureStorage multiStorage = new MultiLogFeatureStorage(featureTable, this, attrTableBinding);
                // enableLog is passed on so the attribute tables follow the same log setting as
                // the main table.
                multiStorage.CreateAttrTables(enableLog);

                // 持久化时需要
                List<string> tblnames;
                List<List<FieldSchema>> fields;
                // Only the table names are kept; the field lists are read but discarded.
                // DropFeatureStorage walks these names.
                attrTableBinding.EnumTableInfos(tableName, out tblnames, out fields);

                // A new list is made, so later changes to tblnames do not reach the table.
                featureTable.SubTables = new List<string>(tblnames);
            }

            return true;
        }

        /// <summary>
        /// Both accessors return this object, because it implements both the database and the
        /// factory interfaces.
        /// </summary>
        public IDatabase GetDatabase()
        {
            return this;
        }

        public IFeatureStorageFactory GetFeatureStorageFactory()
        {
            return this;
        }

        /// <summary>
        /// Returns null for an unknown name, an unrecognised LogType, or a table that is not a
        /// MemoryFeatureStorage. Each call for a LogFeatureStorage table builds a new
        /// LogFeatureStorage wrapper. Any other None or LogSubTable table, including a LogSubTable
        /// one with a null binding, gets a new MultiLogFeatureStorage.
        /// </summary>
        public IFeatureStorage GetFeatureStorage(string tableName, IFeatureAttrTableBinding attrTableBinding = null)
        {
            IntKeyMemoryTable tbl = this.GetTable(tableName);
            if (tbl == null)
            {
                return null;
            }

            switch (tbl.LogType)
            {
                case MemoryTableLogType.LogFeatureStorage:
                    MemoryFeatureStorage storage1 = SystemHelper.CastObject<MemoryFeatureStorage>(tbl);
                    if (storage1 != null)
                    {
                        return new LogFeatureStorage(storage1, this);
                    }
                    break;

                case MemoryTableLogType.None:
                case MemoryTableLogType.LogSubTable:
                    MemoryFeatureStorage storage2 = SystemHelper.CastObject<MemoryFeatureStorage>(tbl);
                    // 无日志、无属性表绑定时直接使用要素表
                    if (storage2 != null && attrTableBinding == null && tbl.LogType == MemoryTableLogType.None)
                    {
                        return storage2;
                    }
                    if (storage2 != null)
                    {
                        return new MultiLogFeatureStorage(storage2, this, attrTableBinding);
                    }
                    break;

                default:
                    return null;
            }

            return null;
        }
        #endregion
    }
}
