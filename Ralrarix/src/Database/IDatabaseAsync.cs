/*
 * Callback-based counterpart of the database interface: every method returns void and reports
 * through its last delegate argument. TypedEventArgs carries a MemoryDataTable or a schema list,
 * and OperationEventArgs carries the outcome of edits, transactions and table calls. It restates
 * the table-factory calls itself instead of inheriting them, and has no batch AddRows or begin,
 * commit and rollback.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;

namespace Ralrarix.Database
{
    /// <summary>
    /// 数据库对象(服务器端对象)
    /// </summary>
    public interface IDatabaseAsync
    {
        #region 数据库查询

        void QueryAsync(string tableName, string sql, EventHandler<TypedEventArgs<MemoryDataTable>> queryCompleted);

        void AddRowAsync(string tableName, DataRowEdit dataRow, EventHandler<OperationEventArgs> addRowCompleted);

        void ModifyRowAsync(string tableName, string sqlWhere, DataRowEdit dataRow, EventHandler<OperationEventArgs> modifyRowCompleted);

        void RemoveRowAsync(string tableName, string sqlWhere, EventHandler<OperationEventArgs> removeRowCompleted);
        #endregion

        #region 数据库事务
        void ExecuteTransactionAsync(TableUpdateCommand[] commands, EventHandler<OperationEventArgs> executeTransactionCompleted);
        #endregion

        #region 表工厂

        void EnumTableSchemaAsync(string tableName, EventHandler<TypedEventArgs<List<FieldSchema>>> enumTableSchemaCompleted);

        void UpdateTableSchemaAsync(string tableName, List<FieldSchema> newSchemas, EventHandler<OperationEventArgs> updateTableSchemaCompleted);

        /// <summary>
        /// Existence comes back through OperationEventArgs rather than a typed bool.
        /// </summary>
        void IsTableExistsAsync(string tableName, EventHandler<OperationEventArgs> isTableExistsCompleted);

        void CreateTableAsync(string tableName, string fieldString, string[] indexFields, EventHandler<OperationEventArgs> createTableCompleted);

        void DropTableAsync(string tableName, EventHandler<OperationEventArgs> dropTableCompleted);
        #endregion
    }
}
