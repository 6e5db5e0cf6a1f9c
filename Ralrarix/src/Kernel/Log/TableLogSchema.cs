/*
 * Defines the three companion tables that log changes to a data table, named by appending fixed
 * suffixes to its name, along with the field lists and constants the log manager uses.
 * CreateLogTables builds them once, DropLogTables removes them, and IsLogEnabled and
 * QueryLogTables read them. Whether the log table exists decides both whether logging is on and
 * whether the tables get created.
 */
using System.Collections.Generic;
using Ralrarix.Kernel.Helper;
using Ralrarix.Database;

namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 为通用关系数据库表定义 日志功能架构
    /// </summary>
    public class TableLogSchema
    {
        internal class TableNames
        {
            private string _dataTableName;
            /// <summary>
            /// Example: for a table "Parcel" the names are "Parcel_Log", "Parcel_LogCheckMark" and
            /// "Parcel_LogData".
            /// </summary>
            public TableNames(string dataTableName)
            {
                _dataTableName = dataTableName;
            }

            public string LogTable
            {
                get { return _dataTableName + "_Log"; }
            }

            public string CheckMarkTable
            {
                get { return _dataTableName + "_LogCheckMark"; }
            }

            public string LogDataTable
            {
                get { return _dataTableName + "_LogData"; }
            }
        }

        /// <summary>
        /// Column list for inserting log items; log_id is left out because the identity column
        /// fills it.
        /// </summary>
        public static List<string> LogItemFieldNames = new List<string>
        {
            TableLogFieldNames.TYPE, TableLogFieldNames.ROW_ID, TableLogFieldNames.LOG_DATA_ID, TableLogFieldNames.TIME, TableLogFieldNames.DESCRIP
        };

        /// <summary>
        /// Column list used when inserting check marks.
        /// </summary>
        public static List<string> CheckMarkFieldNames = new List<string>
        {
            TableLogFieldNames.NAME, TableLogFieldNames.ITEM_ID, TableLogFieldNames.TIME, TableLogFieldNames.DESCRIP
        };

        /// <summary>
        /// 创建记录一个数据表的变化历史的数据表，仅当日志表不存在时才进行建表操作。
        /// </summary>
        public static void CreateLogTables(IIntKeyTableService tableService, string dataTableName, string keyFieldName)
        {
            TableNames tableNames = new TableNames(dataTableName);
            bool tableCreated = false;
            // Only the log table is checked; if it exists, nothing is created even when the other
            // two are missing.
            if (!tableService.IsTableExists(tableNames.LogTable))
            {
                tableCreated = true;
            }

            if (tableCreated)
            {
                // All three tables are dropped before they are created again, so earlier check
                // mark or log data tables do not remain.
                DropLogTables(tableService, dataTableName); // 安全性考虑，删除以前的日志表格

                string tableFieldSchemas = $"{TableLogFieldNames.ID} int IDENTITY (1,1) PRIMARY KEY," +// 日志表格的编号字段必须是自增型的。
                    $"{TableLogFieldNames.NAME} varchar(256), " +
                    $"{TableLogFieldNames.TYPE}  int ," +
                    $"{TableLogFieldNames.ROW_ID}  int ," + // 所操作的数据在数据表中的编号。
                    $"{TableLogFieldNames.LOG_DATA_ID}  int ," + // 如果是修改日志，那么修改之前的数据存储在LogData数据表中此编号处。
                    $"{TableLogFieldNames.TIME}  datetime ," +
                    $"{TableLogFieldNames.DESCRIP} varchar(256) ";
                tableService.CreateTable(tableNames.LogTable, tableFieldSchemas, null);

                tableFieldSchemas = $"{TableLogFieldNames.ID} int IDENTITY (1,1) PRIMARY KEY," + // 日志表格的编号字段必须是自增型的。
                    $"{TableLogFieldNames.NAME} varchar(256), " +
                    $"{TableLogFieldNames.ITEM_ID}  int ," +
                    $"{TableLogFieldNames.TIME}  datetime ," +
                    $"{TableLogFieldNames.USER} varchar(128), " +
                    $"{TableLogFieldNames.DESCRIP} varchar(512) ";
                tableService.CreateTable(tableNames.CheckMarkTable, tableFieldSchemas, null);

                List<FieldSchema> fieldSchemas = tableService.EnumTableSchema(dataTableName);
                // The log data table mirrors the data table's columns after its own identity id,
                // so CommitModifyItem can copy a row field by field and the snapshot can restore
                // it.
                tableFieldSchemas = $"{TableLogFieldNames.ID} int IDENTITY (1,1) PRIMARY KEY," + FieldSchema.ToSchemaString(fieldSchemas); // 日志表格的编号字段必须是自增型的。
                tableService.CreateTable(tableNames.LogDataTable, tableFieldSchemas, null);

                // Every new log starts with a check mark whose item id is 0, the state before any
                // logged change.
                TableLogManagerBase.CreateIntialCheckMark(tableService, tableNames.CheckMarkTable);
            }
        }

        /// <summary>
        /// 删除所有记录一个数据表的变化历史的数据表。
        /// </summary>
        public static void DropLogTables(IIntKeyTableService tableService, string dataTableName)
        {
            TableNames tableNames = new TableNames(dataTableName);
            // CreateLogTables also calls this before it builds new tables.
            tableService.DropTable(tableNames.LogTable);
            tableService.DropTable(tableNames.LogDataTable);
            tableService.DropTable(tableNames.CheckMarkTable);
        }

        /// <summary>
        /// 是否启用了日志功能。
        /// </summary>
        public static bool IsLogEnabled(IIntKeyTableService tableService, string dataTableName)
        {
            // A null service means logging is off.
            if (tableService == null) { return false; }
            TableNames tableNames = new TableNames(dataTableName);
            return tableService.IsTableExists(tableNames.LogTable);
        }

        public static List<MemoryDataTable> QueryLogTables(IIntKeyTableService tableService, string dataTableName)
        {
            List<MemoryDataTable> memDataTbls = new List<MemoryDataTable>();
            if (tableService == null) { return memDataTbls; }
            TableNames tableNames = new TableNames(dataTableName);

            // The result holds, in order: log items, saved row copies and check marks.
            memDataTbls.Add(MemoryDataTable.CreateFromDataRows(tableService.SelectAllRows(tableNames.LogTable)));
            memDataTbls.Add(MemoryDataTable.CreateFromDataRows(tableService.SelectAllRows(tableNames.LogDataTable)));
            memDataTbls.Add(MemoryDataTable.CreateFromDataRows(tableService.SelectAllRows(tableNames.CheckMarkTable)));

            return memDataTbls;
        }
    }


    public class TableLogFieldNames
    {
        public const string ID = "log_id";
        public const string NAME = "log_name";
        public const string TYPE = "log_type";
        public const string ROW_ID = "log_rowid";
        public const string LOG_DATA_ID = "log_logdataid";
        public const string ITEM_ID = "log_itemid";
        public const string TIME = "log_time";
        public const string USER = "log_user";
        public const string DESCRIP = "log_des";
    }

    public class TableLogDeleteFieldConst
    {
        /// <summary>
        /// Column in the data table that marks logical deletion; deletes write it through
        /// ModifyRows, so the data table needs this column, and FIELD_DELTE_TAG_SCHEMA gives its
        /// definition text.
        /// </summary>
        public const string FIELD_DELTE_TAG = "log_deltag";

        public const string FIELD_DELTE_TAG_SCHEMA = "log_deltag int ";

        /// <summary>
        /// 0 marks a live row and 1 a logically deleted one; snapshots switch between them when
        /// undoing adds and deletes.
        /// </summary>
        public const int UNDELETE_VALUE = 0;
        public const int DELETE_VALUE = 1;

        /// <summary>
        /// 判断一行数据是否被逻辑删除了
        /// </summary>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        public static bool IsDeletedRow(DataRowEdit dataRow)
        {
            if (dataRow == null) { return false; }
            // Only a tag equal to DELETE_VALUE counts as deleted, and a null row is treated as
            // present.
            return ConvertHelper.ToInt(dataRow.GetValueAsString(FIELD_DELTE_TAG)) == DELETE_VALUE;
        }
    }
}
