/*
 * Builds SELECT statements with SqlStringHelper and fills a DataSet through DbExecuteHelper. Each
 * shorter Open overload fills in defaults and delegates down to OpenBySql.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace Ralrarix.Database
{
    public class DbDataSetHelper
    {
        public static DataSet Open(IDbSystem dbSystem, string tableName, string fieldList, string where)
        {
            string sql = SqlStringHelper.Select(tableName, fieldList, where);

            return DbDataSetHelper.OpenBySql(dbSystem, sql);
        }

        public static DataSet Open(IDbSystem dbSystem, string tableName, string where)
        {
            // Passes the literal * column list rather than SqlStringHelper.FieldListAll.
            return DbDataSetHelper.Open(dbSystem, tableName, "*", where);
        }

        public static DataSet Open(IDbSystem dbSystem, string tableName)
        {
            return DbDataSetHelper.Open(dbSystem, tableName, SqlStringHelper.WhereTrue);
        }

        /// <summary>
        /// Runs the same query as Open with SqlStringHelper.WhereFalse as the filter, so the
        /// returned DataSet carries the table's column layout.
        /// </summary>
        public static DataSet OpenEmpty(IDbSystem dbSystem, string tableName)
        {
            return DbDataSetHelper.Open(dbSystem, tableName, SqlStringHelper.WhereFalse);
        }

        public static DataSet OpenBySql(IDbSystem dbSystem, string sql)
        {
            return DbExecuteHelper.ExecuteDataSet(dbSystem, sql);
        }
    }
}
