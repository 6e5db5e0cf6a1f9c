/*
 * Keeps a map from table name to IntKeyMemoryTable and implements the database interfaces on top
 * of it. Every public method first looks the table up through GetTable, then delegates to that
 * table, so the real work of queries, edits and key selections happens in IntKeyMemoryTable.
 * Transaction calls do nothing: ExecuteTransaction applies its commands one by one in array order,
 * and a failed step neither stops the rest nor is undone. CreateTable parses a field definition
 * string and refuses a schema for which MemoryServiceHelper finds no key field name. Derived
 * classes can replace or inspect the whole set of tables through the protected LoadFromStorage,
 * AddTableDirect and EnumTables.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Database.Memory
{
    /// <summary>
    /// Holds each table by name, and every call routes to that table. When a table is missing, the
    /// call returns an empty or false result instead of throwing.
    /// </summary>
    public class MemoryDatabaseService: IDatabase, ITableFactory, ITransaction, IIntKeyTableService
    {
        //Key: TableName, Value: MemoryDataTable
        private Hashtable<string, IntKeyMemoryTable> _hashTables = new Hashtable<string, IntKeyMemoryTable>();

        ////////////////////////////////////////////////////////////////////////////////////////////
        #region 接口ITransaction 开始

        //开始一个事务，本对象使用系统内存作为数据存储区，不支持事务处理
        //实际使用中，系统会调用BeginTransaction, CommitTransaction, RollbackTransaction对，来加速操作
        public void BeginTransaction(string transactionName)
        {

        }
        //回滚一个事务，本对象使用系统内存作为数据存储区，不支持事务处理
        public void RollbackTransaction(string transactionName)
        {
        }
        //提交事务，本对象使用系统内存作为数据存储区，不支持事务处理
        public void CommitTransaction(string transactionName)
        {

        }


        #endregion 接口ITransaction 结束

        #region 接口IDatabase 开始
        //复杂的查询，查询结果中的行与当前表结构无关，查询结果一般不会返回一个NoObject结构的对象
        //实际使用中，这个方法用来支持动态表，因为动态表的表结构是变动的，所以返回一个RecordSet
        public MemoryDataTable Query(string tableName, string sql)
        {
            // Unlike the other lookups, a missing table gives null here rather than an empty
            // result, so callers must check for it.
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return null;
            }
            return memTable.Query(sql);
        }

        //新增一个行
        public bool AddRow(string tableName, DataRowEdit dataRow)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return false;
            }
            // Success means the table's AddRow returned a positive number; zero or a negative
            // value counts as failure.
            return memTable.AddRow(dataRow) > 0;
        }

        /// <summary>
        /// The result of each row is ignored, so this returns true even when the table does not
        /// exist.
        /// </summary>
        public bool AddRows(string tableName, List<DataRowEdit> dataRows)
        {
            foreach (DataRowEdit row in dataRows)
            {
                AddRow(tableName, row);
            }
            return true;
        }

        //按着SQL修改数据
        public bool ModifyRow(string tableName, string sqlWhere, DataRowEdit dataRow)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return false;
            }
            return memTable.ModifyRowBySql(sqlWhere, dataRow);
        }
        //按着SQL删除数据
        public bool RemoveRow(string tableName, string sqlWhere)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return true;    //如果表不存在，则认为没有数据，删除成功
            }
            return memTable.RemoveRow(sqlWhere);
        }

        //支持分布式数据操作的处理
        public bool ExecuteTransaction(TableUpdateCommand[] commands)
        {
            // A null array fails, while an empty array succeeds without doing anything.
            if (commands == null)
            {
                return false;
            }
            foreach (TableUpdateCommand command in commands)
            {
                // Command names must match exactly, including case, and any other value is skipped
                // silently. Each step's result is discarded, so this returns true even when every
                // step failed.
                if (command.Command == "add")
                {
                    AddRow(command.TableName, command.DataRow);
                }
                else if (command.Command == "modify")
                {
                    ModifyRow(command.TableName, command.SqlWhere, command.DataRow);
                }
                else if (command.Command == "remove")
                {
                    RemoveRow(command.TableName, command.SqlWhere);
                }
            }
            return true;
        }

        ///获取一个数据表的Schema
        public List<FieldSchema> EnumTableSchema(string tableName)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return new List<FieldSchema>();
            }
            // Returns a new list, but its items are the table's own schema objects.
            return new List<FieldSchema>(memTable.FieldSchemas);
        }

        public bool UpdateTableSchema(string tableName, List<FieldSchema> newSchemas)
        {
            return false;
        }
        //是否存在表格
        public bool IsTableExists(string tableName)
        {
            return (GetTable(tableName) != null);
        }
        //创建表格
        public bool CreateTable(string tableName, string fieldString, string[] indexFields)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            // An existing table is kept unchanged and true is returned, even if fieldString
            // describes different fields.
            if (memTable == null)
            {
                List<FieldSchema> schemas = FieldSchema.SchemasFromString(fieldString);
                string keyFieldName = MemoryServiceHelper.GetIntKeyFieldName(schemas);
                // Without a key field name, no table is created and the call fails.
                if (string.IsNullOrEmpty(keyFieldName))
                {
                    return false;
                }
                _hashTables[tableName] = IntKeyMemoryTable.Create(tableName, keyFieldName, schemas);
            }
            return true;
        }
        //删除表格
        public bool DropTable(string tableName)
        {
            // Returns true whether or not the table existed.
            _hashTables.Remove(tableName);
            return true;
        }
        #endregion 接口IDatabase 结束

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        #region All IMemoryDatabase 接口

        protected IntKeyMemoryTable GetTable(string tableName)
        {
            // Every public method treats a null result as a missing table.
            return _hashTables[tableName];
        }

        protected bool AddTableDirect(IntKeyMemoryTable table)
        {
            if (table == null)
            {
                return false;
            }
            // Replaces any table already stored under the same name.
            _hashTables[table.Name] = table;
            return true;
        }

        protected List<IntKeyMemoryTable> EnumTables()
        {
            return _hashTables.EnumValues();
        }

        /// <summary>
        /// Replaces every table. A later table with the same name overwrites an earlier one.
        /// </summary>
        protected void LoadFromStorage(List<IntKeyMemoryTable> tables)
        {
            _hashTables.Clear();
            foreach (IntKeyMemoryTable table in tables)
            {
                _hashTables[table.Name] = table;
            }
        }

        #endregion

        #region IIntKeyTableService

        ////读取一个字段的最大值
        public int SelectMaxInt(string tableName, string fieldName)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return 0;
            }
            return memTable.SelectMaxInt(fieldName);
        }
        //读取一个条件的IDs列表
        public List<int> SelectIntKeys(string tableName, string resultKeyFieldName, string compareFieldName, ValueFieldCompareType compareOper, int val)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return new List<int>();
            }
            return memTable.SelectIntKeys(compareFieldName, compareOper, val);
        }
        public List<int> SelectStringKeys(string tableName, string resultKeyFieldName, string compareFieldName, StringFieldCompareType compareOper, string val)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return new List<int>();
            }
            return memTable.SelectStringKeys(compareFieldName, compareOper, val);
        }
        ////通过主键数组读取数据
        public List<DataRowEdit> SelectRows(string tableName, string keyFieldName, List<int> keys)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return new List<DataRowEdit>();
            }
            return memTable.GetRows(keys);
        }
        //读取全部的行
        public List<DataRowEdit> SelectAllRows(string tableName)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return new List<DataRowEdit>();
            }
            return memTable.EnumRows();
        }
        //插入取得的行数据到指定的表
        public bool InsertInto(string srcTableName, string destTableName, List<string> fields, string srcKeyFieldName, List<int> keys)
        {
            IntKeyMemoryTable srcTable = GetTable(srcTableName);
            if (srcTable == null)
            {
                return false;
            }
            IntKeyMemoryTable destTable = GetTable(destTableName);
            if (destTable == null)
            {
                return false;
            }
            // When srcKeyFieldName is the source table's key field, rows are fetched directly by
            // key.
            if (srcTable.KeyField == srcKeyFieldName)
            {
                return destTable.InsertRows(fields, srcTable.GetRows(keys));
            }
            //从其他字段转入NO
            StringHashSet keySet = new StringHashSet();
            foreach (int key in keys)
            {
                // Otherwise each int key is turned into its string form, so 42 becomes "42", and
                // rows are matched on the value of srcKeyFieldName.
                keySet.Add(key.ToString());
            }
            List<DataRowEdit> rows = srcTable.GetRowsByValues(srcKeyFieldName, keySet);
            return destTable.InsertRows(fields, rows);
        }
        ////修改数据
        public bool ModifyRows(string tableName, string keyFieldName, List<int> keys, DataRowEdit dataRow)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return false;
            }
            return memTable.ModifyRows(keys, dataRow);
        }
        //删除数据
        public bool RemoveRows(string tableName, string keyFieldName, List<int> keys)
        {
            IntKeyMemoryTable memTable = GetTable(tableName);
            if (memTable == null)
            {
                return false;
            }
            return memTable.RemoveRows(keys);
        }
        ////克隆当前表的Schema
        public virtual bool CloneTable(string srcTableName, string destTableName)
        {
            IntKeyMemoryTable srcTable = GetTable(srcTableName);
            if (srcTable == null)
            {
                return false;
            }
            // An existing destination table is dropped first, so cloning onto a name always
            // replaces what was stored there.
            if (GetTable(destTableName) != null)
            {
                DropTable(destTableName);   //先删除对象表
            }
            //创建目标表，清除原有表，创建字段
            IntKeyMemoryTable destTable = IntKeyMemoryTable.CreateFromTable(srcTable);
            // The copy keeps the source name until it is renamed here. The rename must happen
            // before the copy is stored, so that the stored table's Name matches its map key.
            destTable.Name = destTableName;
            _hashTables[destTableName] = destTable;
            return true;
        }


        #endregion
    }
}
