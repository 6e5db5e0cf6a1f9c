/*
 * Reads and writes tables through one shared IDbSystem, with helper classes building and running
 * the SQL. Query runs SQL through DbExecuteHelper and copies each result row into a
 * MemoryDataTable as trimmed strings. Row writes turn a DataRowEdit into parallel name and value
 * arrays, wrap them, and pass them to a DbTableCommon made for that call. ExecuteTransaction runs
 * add, modify and remove commands between a begin and a commit or rollback under one fixed name.
 * Table-level operations pass straight to DbTableHelper.
 */
namespace Ralrarix.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    public class DbDatabase : IDatabase, ITableFactory, ITransaction
    {
        /// <summary>
        /// Set only by the constructor; every method here, including the row methods called from
        /// ExecuteTransaction, goes through this same object.
        /// </summary>
        protected IDbSystem _dbSystem;

        public DbDatabase(IDbSystem dbSystem)
        {
            _dbSystem = dbSystem;
        }

        public IDbSystem DbSystem
        {
            get
            {
                return _dbSystem;
            }
        }

        public MemoryDataTable Query(string tableName, string sql)
        {
            DbDataReader dataReader = DbExecuteHelper.ExecuteReader(_dbSystem, sql);
            // A null reader makes Query return null instead of an empty table, so callers must
            // check for null.
            if (dataReader == null)
            {
                return null;
            }
            // The fields come from the reader's own columns, so their order matches the indexes
            // that SetAtIndex fills below.
            MemoryDataTable table = new MemoryDataTable(this.GetSchema(dataReader), null);
            while (dataReader.Read())
            {
                DataRowEdit edit = table.NewRow();
                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    // Every value is stored as its ToString text with surrounding whitespace
                    // trimmed, so a padded "ab  " becomes "ab" and the column's original type is
                    // not kept.
                    edit.SetAtIndex(i, dataReader[i].ToString().Trim());
                }
                table.Rows.Add(edit);
            }
            dataReader.Dispose();
            return table;
        }

        private List<FieldSchema> GetSchema(DbDataReader dataReader)
        {
            List<FieldSchema> dbSchema = DbTableHelper.EnumSchema(dataReader);
            return this.ConvertSchema(dbSchema);
        }

        /// <summary>
        /// Returns a new list with one CreateFromSchema copy per input entry in the same order; an
        /// empty input gives an empty list.
        /// </summary>
        protected List<FieldSchema> ConvertSchema(List<FieldSchema> dbFieldSchemas)
        {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            foreach (FieldSchema schema in dbFieldSchemas)
            {
                FieldSchema item = FieldSchema.CreateFromSchema(schema);
                fieldSchemas.Add(item);
            }
            return fieldSchemas;
        }

        public bool AddRow(string tableName, DataRowEdit dataRow)
        {
            List<string> fieldNames;
            DbTableCommon common;
            List<string> values;
            // AddRow takes the row's contents as strings, while ModifyRow and AddRows take them as
            // objects through EnumContents.
            dataRow.EnumContentsString(out fieldNames, out values);
            DbRowPersistWrapper wrapper;
            // PrepareTable fails for a row with no fields or with unequal name and value counts,
            // and then nothing is written.
            if (!this.PrepareTable(tableName, fieldNames.ToArray(), values.ToArray(), out common, out wrapper))
            {
                return false;
            }
            return common.AddRow(wrapper);
        }

        public bool AddRows(string tableName, List<DataRowEdit> dataRows)
        {
            DbTableCommon table;
            List<IDbRowPersist> persisteWrappers;
            // This overload always returns true: rows with no fields or unequal counts are skipped
            // silently, so if every row is skipped, AddRows still runs with an empty list.
            if (!this.PrepareTable(tableName, dataRows, out table, out persisteWrappers))
            {
                return false;
            }
            return table.AddRows(persisteWrappers);
        }

        public bool ModifyRow(string tableName, string sqlWhere, DataRowEdit dataRow)
        {
            List<string> fieldNames;
            List<object> values;
            DbTableCommon table;
            DbRowPersistWrapper wrapper;
            dataRow.EnumContents(out fieldNames, out values);
            if (!this.PrepareTable(tableName, fieldNames.ToArray(), values.ToArray(), out table, out wrapper))
            {
                return false;
            }
            return table.ModifyRow(sqlWhere, wrapper);
        }

        public bool RemoveRow(string tableName, string sqlWhere)
        {
            // The where text goes to SqlStringHelper.Delete unchanged, and the result is whatever
            // ExecuteNonQuery reports.
            string sql = SqlStringHelper.Delete(tableName, sqlWhere);
            return DbExecuteHelper.ExecuteNonQuery(_dbSystem, sql);
        }

        private bool PrepareTable(string tableName, string[] fieldNames, object[] fieldValues, out DbTableCommon table, out DbRowPersistWrapper persisteWrapper)
        {
            table = null;
            persisteWrapper = null;
            // For example, names {"a","b"} with values {1} fail the count check, and a row with
            // zero names fails the first test.
            if ((fieldNames.Length < 1) || (fieldNames.Length != fieldValues.Length))
            {
                return false;
            }
            // Each call builds a new DbTableCommon, with an empty string as its third argument.
            table = new DbTableCommon(_dbSystem, tableName, "");
            persisteWrapper = new DbRowPersistWrapper(fieldNames, fieldValues);
            return true;
        }

        private bool PrepareTable(string tableName, List<DataRowEdit> dataRows, out DbTableCommon table, out List<IDbRowPersist> persisteWrappers)
        {
            table = new DbTableCommon(_dbSystem, tableName, "");
            persisteWrappers = new List<IDbRowPersist>();
            foreach (DataRowEdit edit in dataRows)
            {
                List<string> fieldNames;
                List<object> values;
                edit.EnumContents(out fieldNames, out values);
                if ((fieldNames.Count >= 1) && (fieldNames.Count == values.Count))
                {
                    persisteWrappers.Add(new DbRowPersistWrapper(fieldNames.ToArray(), values.ToArray()));
                }
            }
            return true;
        }

        public List<FieldSchema> EnumTableSchema(string tableName)
        {
            List<FieldSchema> dbSchema = DbTableHelper.EnumSchema(_dbSystem, tableName);
            return this.ConvertSchema(dbSchema);
        }

        public bool UpdateTableSchema(string tableName, List<FieldSchema> newSchemas)
        {
            return false;
        }

        public bool ExecuteTransaction(TableUpdateCommand[] commands)
        {
            // A null or empty batch returns false before any transaction is begun.
            if ((commands == null) || (commands.Length == 0))
            {
                return false;
            }
            try
            {
                // The same name is used here and in the rollback and commit below.
                _dbSystem.BeginTransaction("BatchCommand_Trans");
                foreach (TableUpdateCommand command in commands)
                {
                    // done starts true, so a command string other than the three exact lowercase
                    // words is skipped without failing the batch; "Add", for example, is ignored.
                    bool done = true;
                    if (command.Command == "add")
                    {
                        done = this.AddRow(command.TableName, command.DataRow);
                    }
                    else if (command.Command == "modify")
                    {
                        done = this.ModifyRow(command.TableName, command.SqlWhere, command.DataRow);
                    }
                    else if (command.Command == "remove")
                    {
                        done = this.RemoveRow(command.TableName, command.SqlWhere);
                    }
                    // A command that fails rolls the whole batch back, as an exception does.
                    if (!done)
                    {
                        throw new InvalidOperationException(command.Command + " failed on " + command.TableName);
                    }
                }
            }
            catch
            {
                // Any exception is caught here, including one raised by BeginTransaction, by a
                // helper, or by the throw above. Each of them rolls back and makes the method
                // return false.
                _dbSystem.RollbackTransaction("BatchCommand_Trans");
                return false;
            }
            // The commit is reached only after every command in the array has finished without an
            // exception.
            _dbSystem.CommitTransaction("BatchCommand_Trans");
            return true;
        }

        public bool IsTableExists(string tableName)
        {
            return DbTableHelper.IsTableExists(_dbSystem, tableName);
        }

        public bool CreateTable(string tableName, string fieldString, string[] indexFields)
        {
            // Indexes are made only when the table did not exist, CreateTable succeeded, and
            // indexFields is not null. The method returns true in every case, including when the
            // table already existed.
            if (!DbTableHelper.IsTableExists(_dbSystem, tableName) && (DbTableHelper.CreateTable(_dbSystem, tableName, fieldString) && (indexFields != null)))
            {
                foreach (string str in indexFields)
                {
                    DbTableHelper.CreateIndex(_dbSystem, tableName, str);
                }
            }
            return true;
        }

        public bool DropTable(string tableName)
        {
            try
            {
                // An exception from RemoveTable is turned into a false result.
                return DbTableHelper.RemoveTable(_dbSystem, tableName);
            }
            catch
            {
                return false;
            }
        }

        public bool CopyTable(string srcTableName, string destTableName, bool overwrite)
        {
            if (this.IsTableExists(destTableName))
            {
                if (!overwrite)
                {
                    return false;
                }
                // The result of the drop is not checked, so the copy below is attempted even if
                // the drop failed.
                this.DropTable(destTableName);
            }
            return DbTableHelper.CopyTable(_dbSystem, srcTableName, destTableName);
        }

        public bool InsertInto(string srcTableName, string destTableName, List<string> fields, string where)
        {
            // Passes the field list and where text to DbTableHelper unchanged.
            return DbTableHelper.InsertInto(_dbSystem, srcTableName, destTableName, fields, where);
        }

        public void BeginTransaction(string transactionName)
        {
            // These three methods let callers group their own calls under a name they choose, just
            // as ExecuteTransaction does with its fixed name.
            _dbSystem.BeginTransaction(transactionName);
        }

        public void CommitTransaction(string transactionName)
        {
            _dbSystem.CommitTransaction(transactionName);
        }

        public void RollbackTransaction(string transactionName)
        {
            _dbSystem.RollbackTransaction(transactionName);
        }
    }
}
