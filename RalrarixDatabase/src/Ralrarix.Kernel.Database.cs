/*
 * Provides table-level data access over ADO.NET for ODBC and OLE DB connections. An IDbSystem such
 * as OdbcDbSystem builds commands and adapters. DbTableRoot and its keyed subclasses use those to
 * fill a cached DataSet by WHERE text. They move values through IDbRowPersist implementations such
 * as MemoryDbRowPersist and push pending changes back with the adapter. DbTableHelper and
 * DbSchemaHelper build SQL strings for schema, index and bulk-copy work and run them through
 * DbExecuteHelper. OdbcUtil and OleDbUtil open file-based connections, choosing a driver from the
 * file extension.
 */
using  Ralrarix.Kernel; 
using  Ralrarix.Kernel.Helper;
using  Ralrarix.Database;
using  System.Collections.Generic;
using  System.Data;
using  System.Data.Common;
using  System.Data.Odbc;
using  System.Data.OleDb;
using  System.IO;
namespace Ralrarix.Database {
    /// <summary>
    /// Adapts a DbDataReader to the IDbRow indexers. Reads go to the reader's current row, so the
    /// reader must be positioned with Read first, and the values change each time it advances.
    /// </summary>
    public class DbRowDataReader : IDbRow {
        private DbDataReader dataReader;
        public DbRowDataReader(DbDataReader dataReader) {
            this.dataReader = dataReader;
        }
        public object this[int index] {
            get {
                return this.dataReader[index];
            }
            set {
            }
        }
        public object this[string name] {
            get {
                return this.dataReader[name];
            }
            set {
            }
        }
    }
    /// <summary>
    /// Holds one row's values in memory, keyed by field name and limited to the names given at
    /// construction, and copies them to or from any IDbRow. DbTableRoot.AddRow uses it to carry a
    /// DataRow's values into a new row.
    /// </summary>
    public class MemoryDbRowPersist : IDbRowPersist, IDbRow {
        /// <summary>
        /// Only names that were set or loaded appear here, and Save writes just those, so fields
        /// never touched keep the target row's defaults.
        /// </summary>
        private Hashtable<string, object> m_hashValue = new Hashtable<string, object>();
        /// <summary>
        /// Returned by GetKeyValue for the duplicate check in DbTableRoot.AddRow. It stays null
        /// when the first constructor is used, and loading values does not change it.
        /// </summary>
        private object m_keyFieldValue;
        private List<string> m_fieldNames;
        public MemoryDbRowPersist(List<string> fieldNames) {
            // The list is copied, so later changes to the caller's list do not change which names
            // this row accepts.
            this.m_fieldNames = new List<string>(fieldNames);
        }
        public MemoryDbRowPersist(object keyFieldValue, List<string> fieldNames) {
            this.m_keyFieldValue = keyFieldValue;
            this.m_fieldNames = new List<string>(fieldNames);
        }
        /// <summary>
        /// Both DataRow overloads wrap the row in DbRowDataRow and delegate to the IDbRow versions
        /// below.
        /// </summary>
        public bool Save(DataRow dataRow) {
            return this.Save(new DbRowDataRow(dataRow));
        }
        public bool Load(DataRow dataRow) {
            return this.Load(new DbRowDataRow(dataRow));
        }
        public object this[string fieldName] {
            get {
                return this.m_hashValue[fieldName];
            }
            set {
                // A write to a name outside the list is dropped without error, so a misspelled
                // field name loses the value rather than failing.
                if (this.m_fieldNames.Contains(fieldName)) {
                    this.m_hashValue[fieldName] = value;
                }
            }
        }
        public object this[int index] {
            get {
                // Positions follow the order of the constructor's list. For example, with fields
                // [Id, Name], index 1 reads "Name", and index 2 or -1 returns null.
                if ((index >= 0) && (index < this.m_fieldNames.Count)) {
                    return this[this.m_fieldNames[index]];
                }
                return null;
            }
            set {
                if ((index >= 0) && (index < this.m_fieldNames.Count)) {
                    this[this.m_fieldNames[index]] = value;
                }
            }
        }
        public bool Save(IDbRow dbRow) {
            // Each field is written on its own. A target that rejects a name, such as a DataRow
            // without that column, skips it and continues, so the result is true even if nothing
            // was written.
            foreach (string fieldName in this.m_hashValue.Keys) {
                try {
                    dbRow[fieldName] = this.m_hashValue[fieldName];
                } catch {
                }
            }
            return true;
        }
        public bool Load(IDbRow dbRow) {
            // A field that the source cannot supply throws and is skipped, keeping any value
            // already held for that name.
            foreach (string fieldName in this.m_fieldNames) {
                try {
                    this.m_hashValue[fieldName] = dbRow[fieldName];
                } catch {
                }
            }
            return true;
        }
        public object GetKeyValue() {
            return this.m_keyFieldValue;
        }
    }
    /// <summary>
    /// Reads column metadata into FieldSchema lists and adds columns to tables. DbTableHelper has
    /// similar methods that differ in how they read schema columns and handle failures.
    /// </summary>
    public class DbSchemaHelper {
        /// <summary>
        /// A null reader gives an empty list. The reader is not closed here, so the caller keeps
        /// ownership of it.
        /// </summary>
        public static List<FieldSchema> EnumSchema(DbDataReader dataReader) {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            if (dataReader != null) {
                fieldSchemas = DbSchemaHelper.EnumSchema(dataReader.GetSchemaTable());
            }
            return fieldSchemas;
        }
        public static List<FieldSchema> EnumSchema(IDbSystem dbSystem, string tableName) {
            // The query only serves to get the column layout. The schema table is taken from the
            // reader before it is closed, and a null reader from a failed execution yields an
            // empty list.
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereFalse);
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            DbDataReader dataReader = DbExecuteHelper.ExecuteReader(dbSystem, sql);
            if (dataReader != null) {
                fieldSchemas = DbSchemaHelper.EnumSchema(dataReader.GetSchemaTable());
                dataReader.Close();
            }
            return fieldSchemas;
        }
        /// <summary>
        /// Reads each schema row by fixed position rather than by column name. Position 0 gives the
        /// name, position 2 the size (unboxed as int) and position 24 a value cast to System.Type.
        /// A schema table laid out differently makes these casts or lookups throw.
        /// DbTableHelper.EnumFromSchemaTable resolves the same values by name instead.
        /// </summary>
        private static List<FieldSchema> EnumSchema(DataTable dataTable) {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            if (dataTable != null) {
                int rowCount = dataTable.Rows.Count;
                for (int i = 0; i < rowCount; i++) {
                    System.Type type = (System.Type)dataTable.Rows[i][24];
                    FieldSchema fieldSchema = FieldSchema.CreateFromDbType(dataTable.Rows[i][0].ToString(), DbTypeConvert.ToDatabaseType(type.FullName), (int)dataTable.Rows[i][2]);
                    fieldSchema.SysType = type;
                    fieldSchemas.Add(fieldSchema);
                }
            }
            return fieldSchemas;
        }
        public static bool AppendFields(IDbSystem dbSystem, string tableName, List<string> names, List<string> types) {
            // Names and types pair by index, so lists of different length, or empty lists, are
            // rejected before any SQL runs.
            if ((names.Count != types.Count)) {
                return false;
            }
            if (names.Count <= 0) {
                return false;
            }
            // Runs one ALTER TABLE per field and returns false at the first failure. Fields added
            // before that failure stay in the table.
            for (int i = 0; i < names.Count; i++) {
                string sql = "ALTER TABLE " + SqlStringHelper.BracketName(tableName) + "ADD " + SqlStringHelper.BracketName(names[i].ToString()) + types[i];
                if (!DbExecuteHelper.ExecuteNonQuery(dbSystem, sql)) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Field names come from the columns of a result set opened with no rows. Null means the
        /// data set could not be opened, which callers must tell apart from an empty list.
        /// </summary>
        public static List<string> EnumFieldNames(IDbSystem dbSystem, string tableName) {
            DataSet dataSet = DbDataSetHelper.Open(dbSystem, tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereFalse);
            if (dataSet == null) {
                return null;
            }
            List<string> fieldNames = new List<string>();
            for (int i = 0; i < dataSet.Tables[0].Columns.Count; i++) {
                fieldNames.Add(dataSet.Tables[0].Columns[i].ColumnName);
            }
            return fieldNames;
        }
    }
    /// <summary>
    /// A table wrapper with no key lookup. GetKeyCondition yields an empty condition, so IsExist
    /// reports false for any key and AddRow never rejects a row as a duplicate. Rows are chosen by
    /// WHERE text that the caller supplies.
    /// </summary>
    public class DbTableCommon : DbTableRoot, IDbTableCommon {
        public DbTableCommon(IDbSystem dbSystem, string tableName, string keyField) : 
                base(dbSystem, tableName, keyField) {
        }
        protected override string GetKeyCondition(object keyValue) {
            return "";
        }
        /// <summary>
        /// These methods make the protected DbTableRoot operations public. The WHERE text goes into
        /// the SQL exactly as given.
        /// </summary>
        public bool LoadRow(string sqlWhere, IDbRowPersist dbRowPersist) {
            return base.LoadRow(sqlWhere, dbRowPersist);
        }
        public bool ModifyRow(string sqlWhere, IDbRowPersist dbRowPersist) {
            return base.ModifyRow(sqlWhere, dbRowPersist);
        }
        public bool RemoveRow(string sqlWhere) {
            return base.RemoveRow(sqlWhere);
        }
    }
    public class DbTableHelper {
        /// <summary>
        /// Tests for the table by running a query whose condition is never true. A returned reader
        /// means the statement ran against an existing table, while a null reader or any exception
        /// counts as absent. The reader is closed before returning.
        /// </summary>
        public static bool IsTableExists(IDbSystem dbSystem, string tableName) {
            try {
                string sql = "SELECT * from " + tableName + " where -1>0 ";
                DbDataReader reader = DbExecuteHelper.ExecuteReader(dbSystem, sql);
                if ((reader != null)) {
                    reader.Close();
                    return true;
                }
                return false;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// fieldString goes between the parentheses unchanged, for example the output of
        /// DbTableSchema.FormFieldSchema.
        /// </summary>
        public static bool CreateTable(IDbSystem dbSystem, string tableName, string fieldString) {
            string sql = "CREATE TABLE " + SqlStringHelper.BracketName(tableName) + "( " + fieldString + " ) ";
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
        }
        /// <summary>
        /// A table that does not exist counts as already removed, so repeated calls return true.
        /// Only a failing DROP reports false.
        /// </summary>
        public static bool RemoveTable(IDbSystem dbSystem, string tableName) {
            try {
                if (!DbTableHelper.IsTableExists(dbSystem, tableName)) {
                    return true;
                }
                string sql = "DROP TABLE " + SqlStringHelper.BracketName(tableName);
                return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
            } catch {
                return false;
            }
        }
        public static bool CopyTable(IDbSystem dbSystem, string srcTableName, string destTableName) {
            // A single SELECT INTO statement creates the destination from the source's columns and
            // copies every row.
            string sql = "SELECT * INTO " + SqlStringHelper.BracketName(destTableName) + " FROM " + SqlStringHelper.BracketName(srcTableName);
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
        }
        public static bool InsertInto(IDbSystem dbSystem, string srcTableName, string destTable, List<string> fields, string where) {
            // With no fields there is nothing to insert, so false is returned without running SQL.
            if (fields.Count <= 0) {
                return false;
            }
            // The same list names both the destination and the source columns, so values pair by
            // position. The where text follows the WHERE keyword unchanged, and since the keyword
            // is always emitted it must be a complete condition.
            string flist = SqlStringHelper.FieldList(fields);
            string sql = string.Format("INSERT INTO {0} ( {1} ) SELECT {2} FROM {3} WHERE {4}", 
                    new object[] {
                        destTable, 
                        flist, 
                        flist, 
                        srcTableName, 
                        where});
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
        }
        public static bool ClearTableContent(IDbSystem dbSystem, string tableName) {
            string sql = "DELETE FROM " + SqlStringHelper.BracketName(tableName);
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
        }
        public static bool CreateIndex(IDbSystem dbSystem, string tableName, string fieldName) {
            // The index name is derived from the field, so field "Code" gives "Code_index".
            // DropIndex rebuilds the same name, which means an index made here is dropped by
            // passing the same table and field.
            string indexName = fieldName + "_index";
            string sql = "CREATE INDEX  " + SqlStringHelper.BracketName(indexName) + " ON " + SqlStringHelper.BracketName(tableName) + "(" + SqlStringHelper.BracketName(fieldName) + ")";
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
        }
        public static bool DropIndex(IDbSystem dbSystem, string tableName, string fieldName) {
            string indexName = fieldName + "_index";
            string sql = ("DROP INDEX  " + SqlStringHelper.BracketName(tableName) + "." + SqlStringHelper.BracketName(indexName));
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sql);
        }
        public static bool IsTableEmpty(IDbSystem dbSystem, string tableName) {
            // Reads at most one row. A null reader from a failed query is also reported as empty,
            // so false proves a row exists but true does not prove the table has none.
            string sql = SqlStringHelper.SelectTop(tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue, 1);
            DbDataReader dataReader = DbExecuteHelper.ExecuteReader(dbSystem, sql);
            bool isEmpty = true;
            if (dataReader != null) {
                if (dataReader.Read()) {
                    isEmpty = false;
                }
                dataReader.Close();
            }
            return isEmpty;
        }
        public static List<FieldSchema> EnumSchema(IDbSystem dbSystem, string tableName) {
            // Works like DbSchemaHelper.EnumSchema, but schema columns are found by name through
            // EnumFromSchemaTable.
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereFalse);
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            DbDataReader dataReader = DbExecuteHelper.ExecuteReader(dbSystem, sql);
            if (dataReader != null) {
                fieldSchemas = DbTableHelper.EnumFromSchemaTable(dataReader.GetSchemaTable());
                dataReader.Close();
            }
            return fieldSchemas;
        }
        public static List<FieldSchema> EnumSchema(DbDataReader dataReader) {
            if (dataReader == null) {
                return new List<FieldSchema>();
            }
            return DbTableHelper.EnumFromSchemaTable(dataReader.GetSchemaTable());
        }
        /// <summary>
        /// Compares column names without regard to case, so "columnsize" matches "ColumnSize".
        /// Returns -1 when the table is null, the name is empty or no column matches.
        /// </summary>
        private static int GetSchemaPropertyCollumnIndex(DataTable dataTable, string propertyName) {
            if (((dataTable == null) || string.IsNullOrEmpty(propertyName))) {
                return -1;
            }
            propertyName = propertyName.ToLower();
            for (int i = 0; i < dataTable.Columns.Count; i++) {
                if ((dataTable.Columns[i].ToString().ToLower() == propertyName)) {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// A property column missing from the schema table leaves defaults in every row: empty
        /// name, size 0, empty DbType and no SysType. Each schema row therefore still yields one
        /// FieldSchema.
        /// </summary>
        private static List<FieldSchema> EnumFromSchemaTable(DataTable dataTable) {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            if (dataTable != null) {
                int rowCount = dataTable.Rows.Count;
                int columnNameIndex = DbTableHelper.GetSchemaPropertyCollumnIndex(dataTable, "ColumnName");
                int columnSizeIndex = DbTableHelper.GetSchemaPropertyCollumnIndex(dataTable, "ColumnSize");
                int dataTypeIndex = DbTableHelper.GetSchemaPropertyCollumnIndex(dataTable, "DataType");
                int dataTypeNameIndex = DbTableHelper.GetSchemaPropertyCollumnIndex(dataTable, "DataTypeName");
                for (int i = 0; i < rowCount; i++) {
                    string ColumnName = "";
                    int ColumnSize = 0;
                    string DbType = "";
                    System.Type type = null;
                    if ((columnNameIndex >= 0)) {
                        ColumnName = dataTable.Rows[i][columnNameIndex].ToString();
                    }
                    if ((columnSizeIndex >= 0)) {
                        // The cell is unboxed as int, so it must hold a boxed Int32.
                        ColumnSize = ((int)(dataTable.Rows[i][columnSizeIndex]));
                    }
                    if ((dataTypeIndex >= 0)) {
                        type = ((System.Type)(dataTable.Rows[i][dataTypeIndex]));
                        // The database type string is derived from the .NET full type name, such
                        // as "System.String", through DbTypeConvert.
                        DbType = DbTypeConvert.ToDatabaseType(type.FullName);
                    }
                    FieldSchema fieldSchema = FieldSchema.CreateFromDbType(ColumnName, DbType, ColumnSize);
                    if ((type != null)) {
                        fieldSchema.SysType = type;
                    }
                    fieldSchemas.Add(fieldSchema);
                }
            }
            return fieldSchemas;
        }
        /// <summary>
        /// Copies names and DbType strings pairwise into new lists. Returns true only when at least
        /// one schema was given.
        /// </summary>
        public static bool SchemaToNameTypes(List<FieldSchema> fieldSchemas, out List<string> fieldNames, out List<string> fieldTypes) {
            fieldNames = new List<string>();
            fieldTypes = new List<string>();
            foreach (FieldSchema schema in fieldSchemas) {
                fieldNames.Add(schema.Name);
                fieldTypes.Add(schema.DbType);
            }
            return (fieldNames.Count > 0);
        }
        public static List<string> EnumFieldNames(IDbSystem dbSystem, string tableName) {
            DataSet dataSet = DbDataSetHelper.Open(dbSystem, tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereFalse);
            if (dataSet == null) {
                return null;
            }
            List<string> fieldNames = new List<string>();
            for (int i = 0; i < dataSet.Tables[0].Columns.Count; i++) {
                fieldNames.Add(dataSet.Tables[0].Columns[i].ColumnName);
            }
            return fieldNames;
        }
        public static bool AppendFields(IDbSystem dbSystem, string tableName, List<FieldSchema> fieldSchemas) {
            List<string> names;
            List<string> types;
            // The result is ignored here, because the name and type overload rejects empty lists
            // itself.
            DbTableHelper.SchemaToNameTypes(fieldSchemas, out names, out types);
            return DbTableHelper.AppendFields(dbSystem, tableName, names, types);
        }
        /// <summary>
        /// Unlike DbSchemaHelper.AppendFields, a failing field does not stop the loop. For example,
        /// if the second of three fields fails, the first and third are still added and the method
        /// returns false.
        /// </summary>
        public static bool AppendFields(IDbSystem dbSystem, string tableName, List<string> names, List<string> types) {
            if ((names.Count != types.Count)) {
                return false;
            }
            if (names.Count <= 0) {
                return false;
            }
            bool ret = true;
            for (int i = 0; i < names.Count; i++) {
                // Names are wrapped in square brackets written inline here, not through
                // SqlStringHelper.BracketName.
                string sql = "ALTER TABLE [" + tableName + "] ADD [" + names[i] + "] " + types[i];
                if (!DbExecuteHelper.ExecuteNonQuery(dbSystem, sql)) {
                    ret = false;
                }
            }
            return ret;
        }
        public static DataTable OpenTableRead(IDbSystem dbSystem, string tableName) {
            // Loads the whole table into memory. The result is null when execution fails.
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue);
            return DbExecuteHelper.ExecuteDataTable(dbSystem, sql);
        }
        public static DataSet OpenTableWrite(IDbSystem dbSystem, string tableName, out DataAdapter adapter, out DataTable dataTable) {
            // Opens a result set with no rows but with a working adapter. Rows added to dataTable
            // are inserted by calling adapter.Update on the returned DataSet, and the CopyData
            // batching relies on this pair.
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereFalse);
            return DbExecuteHelper.ExecuteDataSet(dbSystem, sql, out adapter, out dataTable);
        }
        public static bool CopyData(IDbSystem destDbSystem, string destTableName, IDbSystem srcDbSystem, string srcTableName, ILongTaskListener listener = null) {
            // The field list comes from the source, and each copied value is then matched to a
            // destination column of the same name.
            List<string> fieldNames = DbTableHelper.EnumFieldNames(srcDbSystem, srcTableName);
            return DbTableHelper.CopyData(destDbSystem, destTableName, srcDbSystem, srcTableName, fieldNames, listener);
        }
        public static bool CopyData(IDbSystem destDbSystem, string destTableName, IDbSystem srcDbSystem, string srcTableName, List<string> fieldNames, ILongTaskListener listener = null) {
            // The source is read fully into memory before anything is written.
            DataTable srcTable = DbTableHelper.OpenTableRead(srcDbSystem, srcTableName);
            if (srcTable == null) {
                return false;
            }
            return DbTableHelper.CopyData(destDbSystem, destTableName, srcTable, fieldNames, listener);
        }
        public static bool CopyData(IDbSystem destDbSystem, string destTableName, DataTable srcTable, List<string> fieldNames, ILongTaskListener listener = null) {
            try {
                if (srcTable == null) {
                    return false;
                }
                // Pending destination rows are flushed to the database once per maxLoop source
                // rows, which limits how many unsaved rows are held at once.
                int maxLoop = 1000;
                DataAdapter destAdapter;
                DataTable destTable;
                DataSet destDataSet = DbTableHelper.OpenTableWrite(destDbSystem, destTableName, out destAdapter, out destTable);
                if (destTable == null) {
                    return false;
                }
                string strFullTaskName = "copy data";
                int srcRows = srcTable.Rows.Count;
                // Values are copied field by field. A field missing from either table is skipped,
                // and a row that fails is dropped, and neither is counted or reported.
                for (int i = 0; i < srcTable.Rows.Count; i++) {
                    try {
                        DataRow rowSrc = srcTable.Rows[i];
                        DataRow rowDest = destTable.NewRow();
                        foreach (string fieldName in fieldNames) {
                            try {
                                rowDest[fieldName] = rowSrc[fieldName];
                            } catch {
                            }
                        }
                        destTable.Rows.Add(rowDest);
                    } catch {
                    }
                    // With 2500 source rows, flushes happen after indexes 999 and 1999, and the
                    // final Update writes the last 500. Reopening after each flush gives a fresh
                    // empty table, so rows already inserted are neither kept nor sent again.
                    if (((i + 1) 
                                % maxLoop == 0)) {
                        destAdapter.Update(destDataSet);
                        destDataSet = DbTableHelper.OpenTableWrite(destDbSystem, destTableName, out destAdapter, out destTable);
                        if ((listener != null)) {
                            strFullTaskName = "copy data total:" + srcRows.ToString() + "  current: " + (i + 1).ToString();
                            // Progress is reported only at batch boundaries, so a table under 1000
                            // rows raises no event. The message shows i + 1, such as "current:
                            // 1000", while the event arguments carry the zero-based i, 999.
                            listener.OnProgress(null, new LongTaskEventArgs(strFullTaskName, srcRows, i, ""));
                        }
                    }
                }
                // Writes the rows left after the last full batch. An exception here or in an
                // earlier flush returns false, but batches already flushed stay written.
                destAdapter.Update(destDataSet);
                return true;
            } catch (System.Exception exc) {
                exc.ToString();
                return false;
            }
        }
        /// <summary>
        /// Copies rows in memory only. New rows are added to destTable in the Added state and
        /// nothing reaches the database until the caller runs an adapter Update, for example with
        /// the pair from OpenTableWrite. Returns false only when either table is null.
        /// </summary>
        public static bool CopyData(DataTable srcTable, DataTable destTable, List<string> fieldNames) {
            try {
                if (((srcTable == null) || (destTable == null))) {
                    return false;
                }
                for (int i = 0; i < srcTable.Rows.Count; i++) {
                    try {
                        DataRow rowSrc = srcTable.Rows[i];
                        DataRow rowDest = destTable.NewRow();
                        foreach (string fieldName in fieldNames) {
                            try {
                                rowDest[fieldName] = rowSrc[fieldName];
                            } catch {
                            }
                        }
                        destTable.Rows.Add(rowDest);
                    } catch {
                    }
                }
                return true;
            } catch (System.Exception exc) {
                exc.ToString();
                return false;
            }
        }
    }
    /// <summary>
    /// Table wrapper whose key column holds integers, so rows are addressed by an int key.
    /// </summary>
    public class DbTableIntKey : DbTableRoot, IDbTableIntKey, IDbTableKey {
        public DbTableIntKey(IDbSystem dbSystem, string tableName, string keyField) : 
                base(dbSystem, tableName, keyField) {
        }
        /// <summary>
        /// The key must be a boxed int. Null, or a value of another boxed type such as long, gives
        /// an empty condition, which IsExist treats as not found. For example, key 42 becomes
        /// WhereFieldEqualInt(KeyField, 42).
        /// </summary>
        protected override string GetKeyCondition(object keyValue) {
            if (keyValue == null) {
                return "";
            }
            try {
                return SqlStringHelper.WhereFieldEqualInt(this.KeyField, ((int)(keyValue)));
            } catch {
                return "";
            }
        }
        public bool LoadRow(int key, IDbRowPersist dbRowPersist) {
            return base.LoadRow(this.GetKeyCondition(key), dbRowPersist);
        }
        public bool ModifyRow(int key, IDbRowPersist dbRowPersist) {
            return base.ModifyRow(this.GetKeyCondition(key), dbRowPersist);
        }
        public bool RemoveRow(int key) {
            return base.RemoveRow(this.GetKeyCondition(key));
        }
    }
    /// <summary>
    /// Base for the table wrappers. Each instance keeps one DataSet, DataTable, adapter and command
    /// builder, and every query replaces them. Each operation therefore discards the working set
    /// left by the previous one on the same instance.
    /// </summary>
    public abstract class DbTableRoot : IDbTableKey {
        protected IDbSystem dbSystem;
        protected string tableName = "";
        protected string keyField = "";
        private DataSet dataSet;
        private DataTable dataTable;
        private DataAdapter adapter;
        private DbCommandBuilder commandBuilder;
        public DbTableRoot(IDbSystem dbSystem, string tableName, string keyField) {
            this.dbSystem = dbSystem;
            this.tableName = tableName;
            this.keyField = keyField;
        }
        public string TableName {
            get {
                return this.tableName;
            }
        }
        public string KeyField {
            get {
                return this.keyField;
            }
        }
        /// <summary>
        /// Subclasses turn a key value into WHERE text. An empty string means no usable condition.
        /// </summary>
        protected abstract string GetKeyCondition(object keyValue);
        public int GetCount() {
            return DbRowHelper.GetRowCount(this.dbSystem, this.tableName, SqlStringHelper.WhereTrue);
        }
        public bool IsExist(object keyValue) {
            // An empty condition returns false before any query, leaving the cache untouched.
            // Otherwise the matching rows stay cached, and AddRow relies on that.
            string sqlWhere = this.GetKeyCondition(keyValue);
            if (string.IsNullOrEmpty(sqlWhere)) {
                return false;
            }
            this.FillData(sqlWhere, this.KeyField);
            if (this.dataTable == null) {
                return false;
            }
            if (this.dataTable.Rows.Count <= 0) {
                return false;
            }
            return true;
        }
        public int GetRowCount(string sqlWhere) {
            return DbRowHelper.GetRowCountFast(this.dbSystem, this.tableName, this.keyField, sqlWhere);
        }
        public DataRow NewRow() {
            // When nothing is cached, fills with an empty result so the new row carries the
            // table's columns.
            this.CheckDataTable();
            return this.dataTable.NewRow();
        }
        public bool AddRow(List<string> fieldNames, DataRow dataRow) {
            // A DataRow without the key column leaves the key null, and the duplicate check then
            // depends on how the subclass treats a null key.
            object keyValue = null;
            try {
                keyValue = dataRow[this.keyField];
            } catch {
            }
            MemoryDbRowPersist persist = new MemoryDbRowPersist(keyValue, fieldNames);
            persist.Load(dataRow);
            return this.AddRow(persist);
        }
        /// <summary>
        /// IsExist fills the cache with the rows matching the key. When none match, CheckDataTable
        /// keeps that empty table and the new row is inserted through its adapter. An existing key
        /// returns false without writing, and exceptions from Update reach the caller.
        /// </summary>
        public bool AddRow(IDbRowPersist dbRowPersist) {
            if ((dbRowPersist == null)) {
                return false;
            }
            if (this.IsExist(dbRowPersist.GetKeyValue())) {
                return false;
            }
            this.CheckDataTable();
            DataRow dataRow = this.dataTable.NewRow();
            dbRowPersist.Save(new DbRowDataRow(dataRow));
            this.dataTable.Rows.Add(dataRow);
            return this.Update();
        }
        /// <summary>
        /// Adds rows without any duplicate check and skips null entries. The result of Update is
        /// not checked, so true is returned either way. The refill with an empty result then clears
        /// the inserted rows from the cache.
        /// </summary>
        public bool AddRows(List<IDbRowPersist> dbRowPersists) {
            this.CheckDataTable();
            foreach (IDbRowPersist dbRowPersist in dbRowPersists) {
                if ((dbRowPersist != null)) {
                    DataRow dataRow = this.dataTable.NewRow();
                    dbRowPersist.Save(new DbRowDataRow(dataRow));
                    this.dataTable.Rows.Add(dataRow);
                }
            }
            this.Update();
            this.FillData(SqlStringHelper.WhereFalse);
            return true;
        }
        /// <summary>
        /// Only the first matching row is loaded. Since the query has no ORDER BY, which row comes
        /// first depends on the database.
        /// </summary>
        protected bool LoadRow(string sqlWhere, IDbRowPersist dbRowPersist) {
            if ((dbRowPersist == null)) {
                return false;
            }
            this.FillData(sqlWhere);
            if ((this.dataTable == null)) {
                return false;
            }
            if ((this.dataTable.Rows.Count <= 0)) {
                return false;
            }
            DataRow dataRow = this.dataTable.Rows[0];
            dbRowPersist.Load(new DbRowDataRow(dataRow));
            return true;
        }
        /// <summary>
        /// Every matching row receives the same values. A WHERE clause matching three rows updates
        /// all three, including the key field if the persist object holds one.
        /// </summary>
        protected bool ModifyRow(string sqlWhere, IDbRowPersist dbRowPersist) {
            if ((dbRowPersist == null)) {
                return false;
            }
            this.FillData(sqlWhere);
            if ((this.dataTable == null)) {
                return false;
            }
            if ((this.dataTable.Rows.Count <= 0)) {
                return false;
            }
            for (int i = 0; i < this.dataTable.Rows.Count; i++) {
                DataRow dataRow = this.dataTable.Rows[i];
                dbRowPersist.Save(new DbRowDataRow(dataRow));
            }
            this.Update();
            return true;
        }
        /// <summary>
        /// Deletes with direct SQL and bypasses the cache, so rows cached by an earlier fill may
        /// still show the deleted data.
        /// </summary>
        protected bool RemoveRow(string sqlWhere) {
            string sql = SqlStringHelper.Delete(this.tableName, sqlWhere);
            return DbExecuteHelper.ExecuteNonQuery(this.dbSystem, sql);
        }
        /// <summary>
        /// Sends pending changes through the adapter, then AcceptChanges marks the rows unchanged
        /// so a later Update does not send them again. It needs the adapter from a successful
        /// FillData, and its exceptions reach the caller.
        /// </summary>
        private bool Update() {
            this.adapter.Update(this.dataSet);
            this.dataSet.AcceptChanges();
            return true;
        }
        /// <summary>
        /// Clears all cached objects. A null dataTable tells callers that nothing is loaded.
        /// </summary>
        private void Close() {
            if ((this.dataSet != null)) {
                this.dataSet.Clear();
            }
            this.dataTable = null;
            this.dataSet = null;
            this.adapter = null;
            this.commandBuilder = null;
        }
        private void CheckDataTable() {
            if ((this.dataTable == null)) {
                this.FillData(SqlStringHelper.WhereFalse);
            }
        }
        /// <summary>
        /// Clears the previous state before querying. On failure it clears again so no half-built
        /// state is left, and callers detect the failure by dataTable being null.
        /// </summary>
        private bool FillData(string sqlWhere, string fieldList) {
            this.Close();
            try {
                this.dataSet = new DataSet();
                string sql = SqlStringHelper.Select(this.tableName, " * ", sqlWhere);
                // The IDbSystem creates the adapter and command builder for this query. With
                // OdbcDbSystem, the adapter also joins any active transaction.
                this.dbSystem.PrepareAdapter(sql, out this.adapter, out this.commandBuilder);
                this.adapter.Fill(this.dataSet);
                // Only the first table of the filled DataSet is used.
                this.dataTable = this.dataSet.Tables[0];
                return true;
            } catch {
                this.Close();
                return false;
            }
        }
        private bool FillData(string sqlWhere) {
            return this.FillData(sqlWhere, SqlStringHelper.FieldListAll);
        }
    }
    /// <summary>
    /// Collects ordered field definitions, from which CreateTable builds the column list of a
    /// CREATE TABLE statement.
    /// </summary>
    public class DbTableSchema {
        /// <summary>
        /// The name and type lists are kept in step by AddFieldDefine, one entry each per field.
        /// </summary>
        private List<string> m_fieldNames = new List<string>();
        private List<string> m_fieldTypes = new List<string>();
        public bool CreateTable(IDbSystem dbSystem, string tableName) {
            string sql = this.FormFieldSchema();
            return DbTableHelper.CreateTable(dbSystem, tableName, sql);
        }
        /// <summary>
        /// Returns copies, so callers cannot change the stored definitions.
        /// </summary>
        public void EnumFields(out List<string> fieldNames, out List<string> fieldTypes) {
            fieldNames = new List<string>(this.m_fieldNames);
            fieldTypes = new List<string>(this.m_fieldTypes);
        }
        protected void AddFieldDefine(string fieldName, string fieldType) {
            this.m_fieldNames.Add(fieldName);
            this.m_fieldTypes.Add(fieldType);
        }
        /// <summary>
        /// Fields Id INT and Name TEXT give BracketName("Id") + " INT," + BracketName("Name") + "
        /// TEXT". A comma goes only between entries, and no fields give an empty string.
        /// </summary>
        public string FormFieldSchema() {
            string sql = "";
            int count = this.m_fieldNames.Count;
            for (int i = 0; i < count; i++) {
                sql = (sql + (SqlStringHelper.BracketName(this.m_fieldNames[i]) + " " + this.m_fieldTypes[i]));
                if ((i < (count - 1))) {
                    sql = (sql + ",");
                }
            }
            return sql;
        }
    }
    public class DbTableStringKey : DbTableRoot, IDbTableStringKey, IDbTableKey {
        public DbTableStringKey(IDbSystem dbSystem, string tableName, string keyField) : 
                base(dbSystem, tableName, keyField) {
        }
        /// <summary>
        /// A null key gives an empty condition. Any other key is cast to string, and this cast is
        /// not guarded as it is in DbTableIntKey, so a non-string key throws.
        /// </summary>
        protected override string GetKeyCondition(object keyValue) {
            if (keyValue == null) {
                return "";
            }
            return SqlStringHelper.WhereFieldEqual(this.KeyField, ((string)(keyValue)), true);
        }
        public List<string> EnumKeys() {
            // Reads every value of the key column and converts them to strings.
            return ConvertHelper.ToStringArray(DbFieldValueHelper.EnumFieldValues(this.dbSystem, this.TableName, this.KeyField));
        }
        public bool LoadRow(string key, IDbRowPersist dbRowPersist) {
            return base.LoadRow(this.GetKeyCondition(key), dbRowPersist);
        }
        public bool ModifyRow(string key, IDbRowPersist dbRowPersist) {
            return base.ModifyRow(this.GetKeyCondition(key), dbRowPersist);
        }
        public bool RemoveRow(string key) {
            return base.RemoveRow(this.GetKeyCondition(key));
        }
    }
    /// <summary>
    /// Builds commands and adapters on one ODBC connection and allows at most one active
    /// transaction. lock(this) serializes command creation and transaction changes, and new
    /// commands join the active transaction.
    /// </summary>
    public class OdbcDbSystem : IDbSystem, ITransaction {
        private OdbcConnection connection;
        private OdbcTransaction transaction;
        public OdbcDbSystem(OdbcConnection connection) {
            this.connection = connection;
        }
        /// <summary>
        /// Returns true whenever it returns; the command joins the active transaction if there is
        /// one.
        /// </summary>
        public bool PrepareCommand(string sql, out DbCommand command) {
            lock(this) {
                command = new OdbcCommand(sql, this.connection);
                if ((this.transaction != null)) {
                    command.Transaction = this.transaction;
                }
                return true;
            }
        }
        /// <summary>
        /// The command builder derives the insert, update and delete commands from the adapter's
        /// select query. When a transaction is active, the select command is rebuilt to run inside
        /// it. Builder exceptions are swallowed and true is returned, so the adapter can still be
        /// used for Fill.
        /// </summary>
        public bool PrepareAdapter(string sql, out DataAdapter adapter, out DbCommandBuilder commandBuilder) {
            lock(this) {
                adapter = new OdbcDataAdapter(sql, this.connection);
                commandBuilder = new OdbcCommandBuilder(((OdbcDataAdapter)(adapter)));
                try {
                    if ((this.transaction != null)) {
                        ((OdbcDataAdapter)(adapter)).SelectCommand = new OdbcCommand(sql, this.connection, this.transaction);
                        ((OdbcDataAdapter)(adapter)).InsertCommand = new OdbcCommand(sql, this.connection, this.transaction);
                        ((OdbcDataAdapter)(adapter)).UpdateCommand = new OdbcCommand(sql, this.connection, this.transaction);
                        ((OdbcDataAdapter)(adapter)).DeleteCommand = new OdbcCommand(sql, this.connection, this.transaction);
                        ((OdbcDataAdapter)(adapter)).InsertCommand = ((OdbcCommand)(commandBuilder.GetInsertCommand()));
                        ((OdbcDataAdapter)(adapter)).UpdateCommand = ((OdbcCommand)(commandBuilder.GetUpdateCommand()));
                        ((OdbcDataAdapter)(adapter)).DeleteCommand = ((OdbcCommand)(commandBuilder.GetDeleteCommand()));
                    } else {
                        ((OdbcDataAdapter)(adapter)).InsertCommand = ((OdbcCommand)(commandBuilder.GetInsertCommand()));
                        ((OdbcDataAdapter)(adapter)).UpdateCommand = ((OdbcCommand)(commandBuilder.GetUpdateCommand()));
                        ((OdbcDataAdapter)(adapter)).DeleteCommand = ((OdbcCommand)(commandBuilder.GetDeleteCommand()));
                    }
                } catch (System.Exception exc) {
                    exc.ToString();
                }
                return true;
            }
        }
        /// <summary>
        /// A call while a transaction is active is ignored, so nested begins share the outer
        /// transaction.
        /// </summary>
        public void BeginTransaction(string transactionName) {
            lock(this) {
                if ((this.transaction != null)) {
                    return;
                }
                this.transaction = this.connection.BeginTransaction();
            }
        }
        public void RollbackTransaction(string transactionName) {
            lock(this) {
                if ((this.transaction == null)) {
                    return;
                }
                // Clearing the field after Rollback or Commit lets a new transaction begin. Either
                // call without an active transaction does nothing.
                this.transaction.Rollback();
                this.transaction = null;
            }
        }
        public void CommitTransaction(string transactionName) {
            lock(this) {
                if ((this.transaction == null)) {
                    return;
                }
                this.transaction.Commit();
                this.transaction = null;
            }
        }
    }
    /// <summary>
    /// Opens ODBC connections to database files. It derives from DbTableHelper, so the table
    /// helpers can also be called through this name.
    /// </summary>
    public class OdbcUtil : DbTableHelper {
        public static OdbcConnection OpenConnection(string fileName) {
            try {
                // The extension is lowercased, so ".DBF" also selects the dBase-file driver; every
                // other extension uses the .mdb driver. The path is inserted unchanged, any
                // failure returns null, and the caller owns the open connection.
                string fileExt = Path.GetExtension(fileName).ToLower();
                string path = fileName;
                string connectionString;
                if ((fileExt == ".dbf")) {
                    connectionString = "Driver={Microsoft Visual FoxPro Driver};SourceType=DBF;SourceDB=" + path + ";Exclusive=No;NULL=NO;Collate=Machine;BACKGROUNDFETCH=NO;DELETED=NO";
                } else {
                    connectionString = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + path;
                }
                OdbcConnection conn = new OdbcConnection();
                conn.ConnectionString = connectionString;
                conn.Open();
                return conn;
            } catch {
                return null;
            }
        }
        /// <summary>
        /// A null connection is ignored.
        /// </summary>
        public static void CloseConnection(OdbcConnection conn) {
            if ((conn != null)) {
                conn.Close();
            }
        }
    }
    public class OleDbUtil : DbTableHelper {
        /// <summary>
        /// For .dbf files, three provider strings are tried in order and the first that opens is
        /// returned. Other extensions use a single Jet string. For example, "Data.DBF" tries
        /// vfpoledb first, then Jet with dBase IV, then dBase V.
        /// </summary>
        public static OleDbConnection OpenConnection(string fileName) {
            try {
                string fileExt = Path.GetExtension(fileName).ToLower();
                string connectionString;
                if ((fileExt == ".dbf")) {
                    connectionString = "Provider=vfpoledb;Data Source=" + fileName + ";Collating Sequence=machine";
                    OleDbConnection result = OleDbUtil.TryOpen(connectionString);
                    if (result != null) {
                        return result;
                    }
                    connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";Extended Properties=dBase IV";
                    result = OleDbUtil.TryOpen(connectionString);
                    if (result != null) {
                        return result;
                    }
                    connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";Extended Properties=dBase V";
                    result = OleDbUtil.TryOpen(connectionString);
                    if (result != null) {
                        return result;
                    }
                    return null;
                } else {
                    connectionString = "Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + fileName;
                    return OleDbUtil.TryOpen(connectionString);
                }
            } catch (System.Exception) {
                return null;
            }
        }
        /// <summary>
        /// A failed open returns null instead of throwing, which lets OpenConnection move on to the
        /// next provider.
        /// </summary>
        private static OleDbConnection TryOpen(string connStr) {
            try {
                OleDbConnection conn = new OleDbConnection();
                conn.ConnectionString = connStr;
                conn.Open();
                return conn;
            } catch (System.Exception) {
                return null;
            }
        }
        /// <summary>
        /// A null connection is ignored.
        /// </summary>
        public static void CloseConnection(OleDbConnection conn) {
            if ((conn != null)) {
                conn.Close();
            }
        }
    }
}
