/*
 * Records adds, deletes and modifications of rows in one data table into companion log tables, and
 * rebuilds past states of that table from them. Each Push*Item call writes one log row per change;
 * a modify also copies the row into the log data table, and a delete only sets a tag field in the
 * data table. PushCheckMark stores the current highest log id as a check mark. QuerySnapshot later
 * loads the current rows into memory and undoes, newest first, every item logged after that mark.
 * Two in-memory sets suppress repeated modify entries between check marks and are emptied when a
 * mark is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ralrarix.Kernel.Helper;
using Ralrarix.Database;

namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 通用的关系数据库日志管理器。无论数据表结构是什么样的，都可以使用此日志管理器。
    /// 使用要求：数据表主键是int且是唯一的。
    /// </summary>
    public abstract class TableLogManagerBase
    {
        /// <summary>
        /// Gives access to the data table and its three log tables, whose names come from
        /// _tableNames.
        /// </summary>
        private IIntKeyTableService _tableService;
        private string _dataTableName;
        private string _keyFieldName;
        private TableLogSchema.TableNames _tableNames;

        // 最近增加的数据id集合，用于保证快照时增加操作的稳定性。
        private HashSet<int> _newlyAddedNos = new HashSet<int>();

        // 最近修改的id集合，用于保证快照时修改操作的稳定性。
        private HashSet<int> _newlyModifieNos = new HashSet<int>();

        // 数据表字段的名字集合，备用
        private List<string> _datatTableFields = new List<string>();

        /// <summary>
        /// The data table's field list is read once here, so CommitModifyItem copies the columns
        /// known at construction.
        /// </summary>
        public TableLogManagerBase(IIntKeyTableService tableService, string dataTableName, string keyFieldName)
        {
            _tableService = tableService;
            _dataTableName = dataTableName;
            _keyFieldName = keyFieldName;
            _tableNames = new TableLogSchema.TableNames(_dataTableName);

            // These names are the columns copied into the log data table on each modify.
            List<FieldSchema> fieldSchemas = tableService.EnumTableSchema(dataTableName);
            _datatTableFields.AddRange(FieldSchema.ToFieldNames(fieldSchemas));
        }

        public string TableName { get { return _dataTableName; } }

        public string KeyFieldName { get { return _keyFieldName; } }

        /// <summary>
        /// Ids of zero or below are ignored by all three push methods.
        /// </summary>
        public void PushAddItem(int no)
        {
            TryPushAddItem(no);
        }

        /// <summary>
        /// A delete is logical: the row stays in the table with its tag set, as done in
        /// CommitDeleteItem.
        /// </summary>
        public void PushDeleteItem(int no)
        {
            TryPushDeleteItem(no);
        }

        /// <summary>
        /// Call this before the new values are written, because the row's current contents are
        /// copied as the state to restore; only the first modify of a row between check marks is
        /// logged.
        /// </summary>
        public void PushModifyItem(int no)
        {
            TryPushModifyItem(no);
        }

        /// <summary>
        /// 增加一个记忆点。记忆点用于在记忆日志时作为一个参考项目，以利于进行回滚操作。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns>记忆点编号。如果操作失败则编号为0。通过此函数增加的记忆点可以通过编号来恢复以前的某次增加、删除、修改操作。</returns>
        public int PushCheckMark(string name, string description)
        {
            // Emptying the sets first means the first change to each row after this mark is logged
            // again, so the new mark can be undone on its own.
            CommitTempLogItems();

            // The mark stores the highest log item id at this moment. A snapshot later undoes only
            // items with a greater id. For example, if the log holds ids 1..40, the mark stores 40
            // and the snapshot reverts items 41 and up. An empty log gives 0 here.
            int logItemNo = GetCurrentLogItemNo();
            int oldCheckMarkNo = GetCurrentCheckMarkNo();
            TableLogCheckMark checkMark = new TableLogCheckMark(name, logItemNo, description);
            // On success the new mark's id is read back as the highest id in the check mark table;
            // a failed insert returns 0.
            if (AddCheckMark(checkMark))
            {
                return GetCurrentCheckMarkNo();
            }
            return 0;
        }

        /// <summary>
        /// 返回当前发生的所有记忆点
        /// </summary>
        /// <returns></returns>
        public List<LogCheckMark> EnumCheckMarks()
        {
            // All check mark rows are read, including the initial one created together with the
            // log tables.
            List<DataRowEdit> dataRows = _tableService.SelectAllRows(_tableNames.CheckMarkTable);
            List<TableLogCheckMark> checkMarks = ConvertHelper.RowToObjects<TableLogCheckMark>(dataRows, typeof(TableLogCheckMark).Name);
            return TableLogCheckMark.ToCheckMarks(checkMarks);
        }

        /// <summary>
        /// 清除所有日志信息
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// 将当前数据表回滚到某个记忆点，产生一个快照。快照存储的是某个记忆点之前数据表中的内容。此函数不会改变当前数据表中的内容。
        /// </summary>
        /// <param name="destCheckMarkId">某个记忆点的编号</param>
        /// <returns>生成的快照表格。儿当数据通过此表格显示给外部时，通过使用表格数据的副本而不直接使用这里生成的表格。</returns>
        public MemoryDataTable QuerySnapshot(int destCheckMarkId)
        {
            // The snapshot works only on rows read into memory; no table is written.
            Snapshot snapshot = new Snapshot(this);
            return snapshot.QuerySnapshot(destCheckMarkId);
        }

        /// <summary>
        /// One row of the log table: the kind of change, the key of the changed row and, for
        /// modifies, the id of the copied row in the log data table.
        /// </summary>
        protected class DbLogItem : ImmutableNoObject, IDbRowPersist
        {
            public LogItemType Type;
            public int RowId;
            public int LogDataId;
            public DateTime Time;
            public string Description;

            public DbLogItem() { }

            public DbLogItem(LogItemType type, int rowId, DateTime time, string description)
            {
                Type = type;
                RowId = rowId;
                Time = time;
                Description = description;
            }

            public bool Save(IDbRow dbRow)
            {
                // The type is stored as its integer value and read back by casting, so the numeric
                // values of LogItemType must stay stable.
                dbRow["log_type"] = ((int)Type).ToString();
                dbRow["log_rowid"] = RowId; // 记录数据库表的编号，而非记录在表格中的编号。
                dbRow["log_logdataid"] = LogDataId; // 仅当为修改日志的时候才有用。
                dbRow["log_time"] = Time.ToString();
                dbRow["log_des"] = Description;

                return true;
            }

            public bool Load(IDbRow dbRow)
            {
                // No comes from the identity column, which Save never writes.
                No = NumberHelper.ToInt(ConvertHelper.ToSafeString(dbRow["log_id"]));
                Type = (LogItemType)(NumberHelper.ToInt(ConvertHelper.ToSafeString(dbRow["log_type"])));
                RowId = NumberHelper.ToInt(ConvertHelper.ToSafeString(dbRow["log_rowid"]));
                LogDataId = NumberHelper.ToInt(ConvertHelper.ToSafeString(dbRow["log_logdataid"]));
                ConvertHelper.ToSafeDateTime(ConvertHelper.ToSafeString(dbRow["log_time"]), ref Time);
                Description = ConvertHelper.ToSafeString(dbRow["log_des"]);

                return true;
            }

            public object GetKeyValue()
            {
                return No;
            }
        }

        private void TryPushAddItem(int no)
        {
            if (no <= 0) { return; }

            //记录下最近新增加的结点，以便在快照的时候可以正确的分辨出增加的结点。
            _newlyAddedNos.Add(no);
            CommitAddItem(no);
        }

        private void TryPushDeleteItem(int no)
        {
            if (no <= 0) { return; }

            CommitDeleteItem(no);
        }

        private void TryPushModifyItem(int no)
        {
            if (no <= 0) { return; }

            // A row added since the last mark needs no copy, because undoing its add hides it
            // anyway. A row already modified keeps its first copy, which holds its state at the
            // mark; e.g. modifying row 5 twice after a mark logs only the first modify.
            if (_newlyAddedNos.Contains(no)
                || _newlyModifieNos.Contains(no))
            {
                return;
            }

            _newlyModifieNos.Add(no);
            CommitModifyItem(no);
        }

        private void CommitTempLogItems()
        {
            // Called only from PushCheckMark; the sets are not persisted, so a new manager
            // instance starts with them empty.
            _newlyAddedNos.Clear();
            _newlyModifieNos.Clear();
        }

        private void CommitAddItem(int no)
        {
            if (no <= 0) { return; }

            DbLogItem logItem = new DbLogItem(LogItemType.Add, no, DateTime.Now, "");
            AddLogItem(logItem);
        }

        private void CommitDeleteItem(int no)
        {
            if (no <= 0) { return; }

            // Only the tag field is set, to DELETE_VALUE, through ModifyRows on the single key.
            DataRowEdit dataRow = new DataRowEdit(new List<string> { TableLogDeleteFieldConst.FIELD_DELTE_TAG });
            dataRow[TableLogDeleteFieldConst.FIELD_DELTE_TAG] = TableLogDeleteFieldConst.DELETE_VALUE;
            _tableService.ModifyRows(_dataTableName, _keyFieldName, new List<int> { no }, dataRow);

            DbLogItem logItem = new DbLogItem(LogItemType.Delete, no, DateTime.Now, "");
            AddLogItem(logItem);

        }

        private void CommitModifyItem(int no)
        {
            if (no <= 0) { return; }

            // 将所有字段的数据存入到一个数据池中。
            _tableService.InsertInto(_dataTableName, _tableNames.LogDataTable, _datatTableFields, _keyFieldName, new List<int> { no });

            // 强制要求有一个自增型主键。因此必然能够从此表中获取到唯一的编号。默认字段是 "log_id"
            int logDataId = _tableService.SelectMaxInt(_tableNames.LogDataTable, TableLogFieldNames.ID);

            // When no id comes back (0 or less), the modify is not logged at all.
            if (logDataId > 0)
            {
                DbLogItem logItem = new DbLogItem(LogItemType.Modify, no, DateTime.Now, "");
                logItem.LogDataId = logDataId;
                AddLogItem(logItem);
            }
        }

        private class Snapshot
        {
            private TableLogManagerBase _logManager;

            public Snapshot(TableLogManagerBase logManager)
            {
                _logManager = logManager;
            }

            public MemoryDataTable QuerySnapshot(int destCheckMarkId)
            {
                // 读取当前数据表的全部记录。
                List<DataRowEdit> srcRows = _logManager._tableService.SelectAllRows(_logManager._dataTableName);

                // 先读取指定检查点后面发生的所有变化，然后一个一个的撤销
                List<DbLogItem> logItems = _logManager.GetLogItemsSinceCheckMark(destCheckMarkId);
                // A missing check mark gives null and an empty list means no changes; in both
                // cases the current rows are returned unchanged.
                if (logItems != null && logItems.Count > 0)
                {
                    // Add and Delete items keep LogDataId 0, so when any of them is present the
                    // minimum is 0 and every log data row is read.
                    int minLogDataId = GetMinLogDataId(logItems);
                    List<int> logDataIds = _logManager._tableService.SelectIntKeys(_logManager._tableNames.LogDataTable, TableLogFieldNames.ID, TableLogFieldNames.ID, ValueFieldCompareType.GreaterAndEqual, minLogDataId);
                    List<DataRowEdit> logDataRows = _logManager._tableService.SelectRows(_logManager._tableNames.LogDataTable, TableLogFieldNames.ID, logDataIds);

                    // Both sides are keyed by an int so each undo step finds its rows directly:
                    // data rows by the table's key field, copies by log_id.
                    Hashtable<int, DataRowEdit> hashRows = ToHashRows(srcRows, _logManager.KeyFieldName);
                    Hashtable<int, DataRowEdit> hashLogDataRows = ToHashRows(logDataRows, TableLogFieldNames.ID);

                    // 撤销操作要求逆向操作，即倒过来一个一个的撤销。
                    for (int i = logItems.Count - 1; i >= 0; i--)
                    {
                        // Going newest first lets an older change be undone last, e.g. a row
                        // modified and then deleted first gets its tag cleared and then its saved
                        // values back.
                        DbLogItem item = logItems[i];
                        switch (item.Type)
                        {
                            case LogItemType.Add:
                                UndoAdd(hashRows, item);
                                break;
                            case LogItemType.Delete:
                                UndoDelete(hashRows, item);
                                break;
                            case LogItemType.Modify:
                                UndoModify(hashRows, hashLogDataRows, item);
                                break;
                            // Items of any other type are ignored.
                            default: break;
                        }
                    }
                }

                // Rows are only tagged, never removed, so the result holds every current row and
                // readers check the tag with IsDeletedRow.
                return MemoryDataTable.CreateFromDataRows(srcRows);
            }

            /// <summary>
            /// Returns the smallest LogDataId among the items; the caller only calls this with at
            /// least one item.
            /// </summary>
            private int GetMinLogDataId(List<DbLogItem> logItems)
            {
                Debug.Assert(logItems.Count > 0);
                int minId = logItems[0].LogDataId;
                for (int i = 1; i < logItems.Count; i++)
                {
                    if (logItems[i].LogDataId < minId)
                    {
                        minId = logItems[i].LogDataId;
                    }
                }
                return minId;
            }

            private Hashtable<int, DataRowEdit> ToHashRows(List<DataRowEdit> srcRows, string keyField)
            {
                Hashtable<int, DataRowEdit> hashRows = new Hashtable<int, DataRowEdit>();
                foreach (DataRowEdit row in srcRows)
                {
                    // Rows that share a key overwrite each other, and the last one wins.
                    int key = ConvertHelper.ToInt(row.GetValueAsString(keyField));
                    hashRows[key] = row;
                }
                return hashRows;
            }

            /// <summary>
            /// 撤销修改操作
            /// </summary>
            /// <param name="hashRows"></param>
            /// <param name="hashLogDataRows"></param>
            /// <param name="data"></param>
            private void UndoModify(Hashtable<int, DataRowEdit> hashRows, Hashtable<int, DataRowEdit> hashLogDataRows, DbLogItem data)
            {
                DataRowEdit row = hashRows[data.RowId];
                DataRowEdit logDataRow = hashLogDataRows[data.LogDataId];
                if (row != null && logDataRow != null)
                {
                    // The whole row takes the values stored in the copy, which is its state before
                    // that modify.
                    row.SetValues(logDataRow);
                }
            }

            private void UndoDelete(Hashtable<int, DataRowEdit> hashRows, DbLogItem data)
            {
                DataRowEdit row = hashRows[data.RowId];
                if (row != null)
                {
                    // Undoing a delete clears the tag, so the row counts as present again.
                    row[TableLogDeleteFieldConst.FIELD_DELTE_TAG] = TableLogDeleteFieldConst.UNDELETE_VALUE;
                }
            }

            /// <summary>
            /// 撤销增加操作
            /// </summary>
            /// <param name="hashRows"></param>
            /// <param name="data"></param>
            private void UndoAdd(Hashtable<int, DataRowEdit> hashRows, DbLogItem data)
            {
                DataRowEdit row = hashRows[data.RowId];
                if (row != null)
                {
                    // Undoing an add hides the row by setting its tag rather than removing it from
                    // the result.
                    row[TableLogDeleteFieldConst.FIELD_DELTE_TAG] = TableLogDeleteFieldConst.DELETE_VALUE;
                }
            }
        }

        /// <summary>
        /// Highest check mark id, never below 1.
        /// </summary>
        private int GetCurrentCheckMarkNo()
        {
            int no = _tableService.SelectMaxInt(_tableNames.CheckMarkTable, TableLogFieldNames.ID);
            if (no < 1)
            {
                no = 1;
            }
            return no;
        }

        private bool AddCheckMark(TableLogCheckMark checkMark)
        {
            // The row is built from CheckMarkFieldNames; the id column is not among them and is
            // assigned by the database.
            DataRowEdit dataRow = new DataRowEdit(TableLogSchema.CheckMarkFieldNames);
            checkMark.Save(dataRow);
            return _tableService.AddRow(_tableNames.CheckMarkTable, dataRow);
        }

        private TableLogCheckMark GetCheckMark(int no)
        {
            List<DataRowEdit> dataRows = _tableService.SelectRows(_tableNames.CheckMarkTable, TableLogFieldNames.ID, new List<int> { no });
            if (dataRows.Count <= 0) { return null; }
            return ConvertHelper.RowToObject<TableLogCheckMark>(dataRows[0], typeof(TableLogCheckMark).Name);
        }

        /// <summary>
        /// Highest log item id, or 0 for an empty log, so a mark taken then covers every later
        /// item.
        /// </summary>
        private int GetCurrentLogItemNo()
        {
            int no = _tableService.SelectMaxInt(_tableNames.LogTable, TableLogFieldNames.ID);
            if (no < 1)
            {
                no = 0;
            }
            return no;
        }

        private bool AddLogItem(DbLogItem logItem)
        {
            // As with check marks, log_id is left to the identity column.
            DataRowEdit dataRow = new DataRowEdit(TableLogSchema.LogItemFieldNames);
            logItem.Save(dataRow);
            return _tableService.AddRow(_tableNames.LogTable, dataRow);
        }

        private List<DbLogItem> GetLogItemsSinceCheckMark(int checkMarkNo)
        {
            TableLogCheckMark ckm = GetCheckMark(checkMarkNo);
            if (ckm == null)
            {
                return null;
            }

            // Selecting ids greater than the mark's ItemId and then sorting gives the later
            // changes oldest first, the order the reverse undo loop expects.
            List<int> logItemIds = _tableService.SelectIntKeys(_tableNames.LogTable, TableLogFieldNames.ID, TableLogFieldNames.ID, ValueFieldCompareType.Greater, ckm.ItemId);
            logItemIds.Sort(); // 确保从小到大的顺序

            return ConvertHelper.RowToObjects<DbLogItem>
                (_tableService.SelectRows(_tableNames.LogTable,
                                            TableLogFieldNames.ID, logItemIds),
                                            typeof(DbLogItem).Name);
        }

        /// <summary>
        /// 创建一个初始化记忆点。本函数只用于新建数据表时调用。
        /// </summary>
        /// <param name="checkMarkTableName"></param>
        internal static void CreateIntialCheckMark(IIntKeyTableService tableService, string checkMarkTableName)
        {
            // ItemId 0 makes a snapshot to this mark undo every logged change.
            TableLogCheckMark checkMark = new TableLogCheckMark("初始状态", 0);
            DataRowEdit dataRow = new DataRowEdit(TableLogSchema.CheckMarkFieldNames);
            checkMark.Save(dataRow);
            tableService.AddRow(checkMarkTableName, dataRow);
        }
    }
}
