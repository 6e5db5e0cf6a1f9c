/*
 * Combines table creation and schema handling, named transactions, and row queries and edits that
 * address rows by table name plus raw SQL text or a where clause.
 */
using System.Collections.Generic;

namespace Ralrarix.Database
{
    /// <summary>
    /// 数据库对象(服务器端对象)
    /// </summary>
    public interface IDatabase:ITableFactory,ITransaction
    {
        #region 数据库查询

        MemoryDataTable Query(string tableName, string sql);

        bool AddRow(string tableName, DataRowEdit dataRow);

        bool AddRows(string tableName, List<DataRowEdit> dataRows);

        bool ModifyRow(string tableName, string sqlWhere, DataRowEdit dataRow);

        bool RemoveRow(string tableName, string sqlWhere);
        #endregion

        #region 数据库事务

        bool ExecuteTransaction(TableUpdateCommand[] commands);
        #endregion
    }
}
