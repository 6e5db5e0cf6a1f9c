/*
 * Describes one write that an IDatabase carries out in ExecuteTransaction. The factories set
 * Command to one of the three constants and fill only the fields that kind of write needs: a row
 * for ADD, a where condition and a row for MODIFY, and only a where condition for REMOVE.
 */
using System.Data;
using Ralrarix.Kernel;

namespace Ralrarix.Database
{
    /// <summary>
    /// 数据表的相关动作
    /// </summary>
    public class TableUpdateCommand
    {
        public const string ADD = "add";
        public const string MODIFY = "modify";
        public const string REMOVE = "remove";

        public DataRowEdit DataRow;

        public static TableUpdateCommand NewAddCommand(string tableName,  DataRowEdit dataRow)
        {
            return new TableUpdateCommand() { Command = TableUpdateCommand.ADD, TableName = tableName, 
                DataRow =dataRow };
        }

        public static TableUpdateCommand NewModifyCommand(string tableName,  string sqlWhere, DataRowEdit dataRow)
        {
            return new TableUpdateCommand() { Command = TableUpdateCommand.MODIFY, TableName = tableName, SqlWhere = sqlWhere, 
            DataRow = dataRow };
        }

        public static TableUpdateCommand NewRemoveCommand(string tableName, string sqlWhere)
        {
            return new TableUpdateCommand() { Command = TableUpdateCommand.REMOVE, TableName = tableName,
                SqlWhere = sqlWhere };
        }

        /// <summary>
        /// Fields a factory leaves unset keep their defaults, which are empty strings, and a null
        /// DataRow for REMOVE.
        /// </summary>
        public string Command = "";                // add,modify,remove
        public string TableName = "";
        public string SqlWhere = "";
    }
}
