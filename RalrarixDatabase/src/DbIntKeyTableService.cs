/*
 * Offers operations on tables whose rows are identified by an integer key field. It builds WHERE
 * clauses from key lists or field comparisons and passes them to an internal DbDatabase. Reads go
 * through DatabaseHelper or Query, and ConvertHelper turns their string results into int lists.
 * Writes and table management are forwarded to the same DbDatabase, so they share its IDbSystem
 * and any transaction open on it.
 */
namespace Ralrarix.Database
{
    using Ralrarix.Kernel.Helper;
    using System;
    using System.Collections.Generic;

    public class DbIntKeyTableService : IIntKeyTableService, ITableFactory
    {
        /// <summary>
        /// Built from the dbSystem given to the constructor; every method uses this one instance.
        /// </summary>
        private DbDatabase _database;

        public DbIntKeyTableService(IDbSystem dbSystem)
        {
            _database = new DbDatabase(dbSystem);
        }

        /// <summary>
        /// Returns the largest value of fieldName as an int. Returns 0 when the helper's result
        /// does not parse as an int, for example when it is empty or not numeric.
        /// </summary>
        public int SelectMaxInt(string tableName, string fieldName)
        {
            int maxValue;
            if (int.TryParse(DatabaseHelper.SelectMax(_database, tableName, fieldName), out maxValue))
            {
                return maxValue;
            }
            return 0;
        }

        /// <summary>
        /// Forwards unchanged to the int SelectKeys overload.
        /// </summary>
        public List<int> SelectIntKeys(string tableName, string resultKeyFieldName, string compareFieldName, ValueFieldCompareType compareOper, int val)
        {
            return this.SelectKeys(tableName, resultKeyFieldName, compareFieldName, compareOper, val);
        }

        /// <summary>
        /// Compares compareFieldName with val using the operator text ConvertHelper gives for
        /// compareOper, for example a greater-than test against 5. Returns the resultKeyFieldName
        /// values of the matching rows as ints.
        /// </summary>
        public List<int> SelectKeys(string tableName, string resultKeyFieldName, string compareFieldName, ValueFieldCompareType compareOper, int val)
        {
            string where = SqlStringHelper.WhereFieldCompareInt(compareFieldName, ConvertHelper.ToStringCompareOper(compareOper), val);
            return ConvertHelper.ToIntArray(DatabaseHelper.SelectValues(_database, tableName, resultKeyFieldName, where));
        }

        /// <summary>
        /// Matches the string field exactly or by one of three LIKE forms. For a compareOper
        /// outside these four cases no clause is built here, and the query still runs.
        /// </summary>
        public List<int> SelectStringKeys(string tableName, string resultKeyFieldName, string compareFieldName, StringFieldCompareType compareOper, string val)
        {
            string str = "";
            switch (compareOper)
            {
                case StringFieldCompareType.Equal:
                    str = SqlStringHelper.WhereFieldEqual(compareFieldName, val, true);
                    break;

                case StringFieldCompareType.Like:
                    str = SqlStringHelper.WhereFieldLike(compareFieldName, val);
                    break;

                case StringFieldCompareType.BeginLike:
                    str = SqlStringHelper.WhereFieldBeginLike(compareFieldName, val);
                    break;

                case StringFieldCompareType.EndLike:
                    str = SqlStringHelper.WhereFieldEndLike(compareFieldName, val);
                    break;
            }
            return ConvertHelper.ToIntArray(DatabaseHelper.SelectValues(_database, tableName, resultKeyFieldName, str));
        }

        /// <summary>
        /// Same matching as SelectStringKeys, except that an unrecognised compareOper returns an
        /// empty list without querying.
        /// </summary>
        public List<int> SelectKeys(string tableName, string resultKeyFieldName, string compareFieldName, StringFieldCompareType compareOper, string val)
        {
            string str;
            switch (compareOper)
            {
                case StringFieldCompareType.Equal:
                    str = SqlStringHelper.WhereFieldEqual(compareFieldName, val, true);
                    break;

                case StringFieldCompareType.Like:
                    str = SqlStringHelper.WhereFieldLike(compareFieldName, val);
                    break;

                case StringFieldCompareType.BeginLike:
                    str = SqlStringHelper.WhereFieldBeginLike(compareFieldName, val);
                    break;

                case StringFieldCompareType.EndLike:
                    str = SqlStringHelper.WhereFieldEndLike(compareFieldName, val);
                    break;

                default:
                    return new List<int>();
            }
            return ConvertHelper.ToIntArray(DatabaseHelper.SelectValues(_database, tableName, resultKeyFieldName, str));
        }

        /// <summary>
        /// Returns full rows whose keyFieldName is in keys. An empty key list returns an empty list
        /// at once, so an IN clause with no items is never built.
        /// </summary>
        public List<DataRowEdit> SelectRows(string tableName, string keyFieldName, List<int> keys)
        {
            if (keys.Count <= 0)
            {
                return new List<DataRowEdit>();
            }
            string sqlWhere = SqlStringHelper.WhereFieldIn<int>(keyFieldName, keys);
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, sqlWhere);
            return _database.Query(tableName, sql).Rows;
        }

        /// <summary>
        /// Reads every row by selecting all fields with an always-true condition.
        /// </summary>
        public List<DataRowEdit> SelectAllRows(string tableName)
        {
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue);
            return _database.Query(tableName, sql).Rows;
        }

        /// <summary>
        /// Unlike DbDatabase.CopyTable, this always replaces an existing destination before
        /// copying.
        /// </summary>
        public bool CloneTable(string srcTableName, string destTableName)
        {
            if (this.IsTableExists(destTableName))
            {
                this.DropTable(destTableName);
            }
            return DbTableHelper.CopyTable(_database.DbSystem, srcTableName, destTableName);
        }

        /// <summary>
        /// Copies the listed fields of the source rows whose srcKeyFieldName is in keys into the
        /// destination table.
        /// </summary>
        public bool InsertInto(string srcTableName, string destTableName, List<string> fields, string srcKeyFieldName, List<int> keys)
        {
            string where = SqlStringHelper.WhereFieldIn<int>(srcKeyFieldName, keys);
            return DbTableHelper.InsertInto(_database.DbSystem, srcTableName, destTableName, fields, where);
        }

        public bool AddRow(string tableName, DataRowEdit dataRow)
        {
            return _database.AddRow(tableName, dataRow);
        }

        public bool AddRows(string tableName, List<DataRowEdit> dataRows)
        {
            return _database.AddRows(tableName, dataRows);
        }

        /// <summary>
        /// Applies the same field values to every row whose key is in keys, in a single update.
        /// </summary>
        public bool ModifyRows(string tableName, string keyFieldName, List<int> keys, DataRowEdit dataRow)
        {
            string sqlWhere = SqlStringHelper.WhereFieldIn<int>(keyFieldName, keys);
            return _database.ModifyRow(tableName, sqlWhere, dataRow);
        }

        /// <summary>
        /// Deletes every row whose key is in keys in one statement.
        /// </summary>
        public bool RemoveRows(string tableName, string keyFieldName, List<int> keys)
        {
            string sqlWhere = SqlStringHelper.WhereFieldIn<int>(keyFieldName, keys);
            return _database.RemoveRow(tableName, sqlWhere);
        }

        /// <summary>
        /// The remaining members forward unchanged to the wrapped DbDatabase.
        /// </summary>
        public bool IsTableExists(string tableName)
        {
            return _database.IsTableExists(tableName);
        }

        public bool CreateTable(string tableName, string fieldString, string[] indexFields)
        {
            return _database.CreateTable(tableName, fieldString, indexFields);
        }

        public bool DropTable(string tableName)
        {
            return _database.DropTable(tableName);
        }

        public List<FieldSchema> EnumTableSchema(string tableName)
        {
            return _database.EnumTableSchema(tableName);
        }

        public bool UpdateTableSchema(string tableName, List<FieldSchema> newSchemas)
        {
            return _database.UpdateTableSchema(tableName, newSchemas);
        }
    }
}
