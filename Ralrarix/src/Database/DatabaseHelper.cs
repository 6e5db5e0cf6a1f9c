/*
 * Reads from and writes to an IDatabase. Selects are built as SQL text by SqlStringHelper and sent
 * through Query, which returns a MemoryDataTable. Writes turn objects into DataRowEdit rows
 * through their Save method. Single-value selects all reduce to SelectValues, which keeps only the
 * first column of each row as a string. Batch writes wrap every row in a TableUpdateCommand and
 * pass the array to ExecuteTransaction, so the whole batch shares one transaction and one boolean
 * result.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Database
{
    /// <summary>
    /// 数据存取相关的辅助类。
    /// </summary>
    public class DatabaseHelper
    {
        #region select

        /// <summary>
        /// Reads column 0 of every returned row as a string, so the select must put the wanted
        /// field first. A null table gives an empty list, never null.
        /// </summary>
        public static List<string> SelectValues(IDatabase dbService, string tableName, string sqlSelect)
        {
            List<string> values = new List<string>();
            MemoryDataTable table = dbService.Query(tableName, sqlSelect);
            if (table != null)
            {
                foreach (DataRowEdit row in table.Rows)
                {
                    values.Add(ConvertHelper.ToSafeString(row.GetAtIndex(0)));
                }
            }
            return values;
        }

        /// <summary>
        /// Builds "select fieldName from tableName where ..." and reuses the first-column reader
        /// above. An empty where becomes SqlStringHelper.WhereTrue inside Select.
        /// </summary>
        public static List<string> SelectValues(IDatabase dbService,string tableName, string fieldName, string where)
        {
            string SqlSelect = SqlStringHelper.Select(tableName, fieldName, where); 
            return SelectValues(dbService,tableName, SqlSelect);
        }

        public static string SelectMax(IDatabase dbService, string tableName, string fieldName)
        {
            string SqlSelect = SqlStringHelper.SelectMax(tableName, fieldName, SqlStringHelper.WhereTrue);
            List<string> values = SelectValues(dbService,tableName, SqlSelect);
            // An empty string is returned when the query yields no rows.
            if (values.Count > 0)
            {
                return values[0];
            }
            return "";
        }

        public static string SelectMin(IDatabase dbService,string tableName, string fieldName)
        {
             string SqlSelect = SqlStringHelper.SelectMin(tableName, fieldName, SqlStringHelper.WhereTrue);
            List<string> values = SelectValues(dbService,tableName, SqlSelect);
            if (values.Count > 0)
            {
                return values[0];
            }
            return "";
        }

        /// <summary>
        /// SqlStringHelper.SelectDistinct inserts where as given, so an empty or null condition is
        /// replaced here by the always-true one to keep the SQL complete.
        /// </summary>
        public static List<string> SelectDistinct(IDatabase dbService, string tableName, string fieldName,string where="")
        {
            if (string.IsNullOrEmpty(where))
            { where = SqlStringHelper.WhereTrue; }
            string SqlSelect = SqlStringHelper.SelectDistinct(tableName, fieldName, where);
            return SelectValues(dbService,tableName, SqlSelect);
        }

        /// <summary>
        /// Each row is loaded into a fresh instance made by SystemHelper.NewObject from
        /// objectTypeName, so the type named there decides the concrete class. An empty field list
        /// selects every column, and a null query result gives an empty list.
        /// </summary>
        public static List< T> SelectObjects< T>(
            IDatabase dbService, 
            string tableName, 
            string fieldListString,
            string sqlWhere, 
            string objectTypeName)
            where T : IDbRowPersist,new()
        {
            if (string.IsNullOrEmpty(fieldListString))
            {
                fieldListString = SqlStringHelper.FieldListAll;
            }
            string sqlSelect = SqlStringHelper.Select(tableName, fieldListString, sqlWhere);
             MemoryDataTable dataSet = dbService.Query(tableName, sqlSelect);
            List<T> results = new List<T>();
            if (dataSet == null)
            {
                return results;
            }
            foreach (DataRowEdit row in dataSet.Rows)
            {
                T instance = SystemHelper.NewObject< T>(objectTypeName);
                instance.Load(row);
                results.Add(instance);
            }

             return results;

        }

        #endregion

        #region Add, Modify, Delete

        public static bool AddRows(IDatabase dbService, string tableName, List<DataRowEdit> rows)
        {
            List<TableUpdateCommand> commands = new List<TableUpdateCommand>();
            foreach (DataRowEdit row in rows)
            {
                TableUpdateCommand cmd = TableUpdateCommand.NewAddCommand(tableName, row);
                commands.Add(cmd);
            }
            // All add commands go into a single ExecuteTransaction call. An empty rows list sends
            // an empty command array.
            return dbService.ExecuteTransaction(commands.ToArray());
        }

        /// <summary>
        /// The new row holds only the listed fields, so Save fills just those. The row is then sent
        /// on its own through AddRow, outside any batch.
        /// </summary>
        public static bool AddObject<T>(IDatabase dbService, string tableName, List<string> fieldNames, T obj)
            where T : IDbRowPersist
        {
            DataRowEdit row = new DataRowEdit(fieldNames);
            obj.Save(row);
            return dbService.AddRow(tableName, row);
        }

        /// <summary>
        /// 添加“实现Idbrow接口”对象列表
        /// </summary>
        public static bool AddObjects<T>(IDatabase dbService, string tableName, List<string> fieldNames, List<T> objs)
            where T : IDbRowPersist
        {
            List<DataRowEdit> rows = new List<DataRowEdit>();
            foreach (T obj in objs)
            {
                DataRowEdit row = new DataRowEdit(fieldNames);
                obj.Save(row);
                rows.Add(row);
            }
            // Rows are built first and then handed to AddRows, so all objects are inserted in one
            // transaction.
            return AddRows(dbService, tableName, rows);
        }

        public static bool ModifyObject<T>(IDatabase dbService, string tableName, List<string> fieldNames, string keyField, T obj)
            where T : IDbRowPersist,INoObject
        {
            DataRowEdit row = new DataRowEdit(fieldNames);
            obj.Save(row);
            // The object's integer No selects the row. For example, keyField "Id" and No 7 give (
            // Id = 7 ), so only rows with that key are modified.
            string sqlWhere = SqlStringHelper.WhereFieldEqualInt(keyField, obj.No);
            return dbService.ModifyRow(tableName, sqlWhere, row);
        }

         /// <summary>
        /// 修改“实现Idbrow并且实现INoObject”对象列表
        /// </summary>
        public static bool ModifyObjects<T>(IDatabase dbService, string tableName, List<string> fieldNames, string keyField, List<T> objs)
            where T : IDbRowPersist,INoObject
        {
            List<TableUpdateCommand> commands = new List<TableUpdateCommand>();
            foreach (T obj in objs)
            {
                DataRowEdit row = new DataRowEdit(fieldNames);
                obj.Save(row);
                string sqlWhere = SqlStringHelper.WhereFieldEqualInt(keyField, obj.No);
                TableUpdateCommand cmd = TableUpdateCommand.NewModifyCommand(tableName, sqlWhere, row);
                commands.Add(cmd);
            }
            // Every object gets its own modify command keyed by its No, and all of them run in one
            // transaction.
            return dbService.ExecuteTransaction(commands.ToArray());
        }
        #endregion

    }
}
