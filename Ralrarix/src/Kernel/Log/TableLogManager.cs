/*
 * Passes the table service, table name and key field straight to TableLogManagerBase, adding
 * nothing.
 */
namespace Ralrarix.Kernel.Log
{
    public class TableLogManager : TableLogManagerBase
    {
        public TableLogManager(Ralrarix.Database.IIntKeyTableService tableService, string dataTableName, string keyFieldName) : base(tableService, dataTableName, keyFieldName) { }

    }
}
