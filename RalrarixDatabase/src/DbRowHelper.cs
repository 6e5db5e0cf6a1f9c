/*
 * Counts and looks up rows with SqlStringHelper queries and turns row fields into strings. The
 * counting methods read the first column of the first result row through a DbDataReader and then
 * close it. GetFirstDataRowByFieldValue goes through DbDataSetHelper instead.
 */
using System;

using System.Data;
using System.Data.Common;


namespace Ralrarix.Database
{
    public class DbRowHelper
    {
        public static bool IsRowExists(IDbSystem dbSystem, string tableName, string fieldName, string fieldValue)
        {
            return (DbRowHelper.GetRowCount(dbSystem,tableName,SqlStringHelper.WhereFieldEqual(fieldName,fieldValue,true)) > 0);
        }


        /// <summary>
        /// Null, DBNull and any lookup failure all come back as an empty string, so a missing
        /// column cannot be told apart from an empty field.
        /// </summary>
        public static string ConvertToString(IDbRow dataRow, string fieldName)
        {
            try
            {
                object o = dataRow[fieldName];
                if (o != null)
                {
                    return o.ToString();
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        public static string ConvertToString(DataRow dataRow, string fieldName)
        {
            try
            {
                object o = dataRow[fieldName];
                if (o != null)
                {
                    return o.ToString();
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        public static int GetRowCount(IDbSystem dbSystem, string tableName, string where)
        {
            string sql = SqlStringHelper.SelectCount(tableName, where);

            DbDataReader reader = DbExecuteHelper.ExecuteReader(dbSystem, sql);

            int iCount = 0;

            if (reader != null)
            {
                if (reader.Read())
                {
                    // The count goes through its text form, so any numeric type the provider
                    // returns is accepted. Text 42 gives 42, while text that does not parse as an
                    // int, such as 3000000000, leaves 0.
                    int.TryParse(reader.GetValue(0).ToString(), out iCount);
                }
                reader.Close();
            }

            return iCount;
        }

        /// <summary>
        /// 获取数据条目，根据字段名统计（避免字段过多时，查询缓慢的现象）,仅适用于SQL-SERVER
        /// </summary>
        /// <param name="dbSystem"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public static int GetRowCountFast(IDbSystem dbSystem, string tableName, string fieldName, string where)
        {
            // Uses the same reading steps as GetRowCount, with the count built by
            // SelectCountCondition on fieldName.
            string sql = SqlStringHelper.SelectCountCondition(tableName, fieldName, where);

            DbDataReader reader = DbExecuteHelper.ExecuteReader(dbSystem, sql);

            int iCount = 0;

            if (reader != null)
            {
                if (reader.Read())
                {
                    int.TryParse(reader.GetValue(0).ToString(), out iCount);
                }
                reader.Close();
            }

            return iCount;
        }

        /// <summary>
        /// Loads every column of all matching rows and returns the first, still attached to its
        /// DataSet. A null result means no row matched.
        /// </summary>
        public static DataRow GetFirstDataRowByFieldValue(IDbSystem dbSystem, string tableName, string fieldName, string fieldValue)
        {
            DataSet dataSet = DbDataSetHelper.Open(dbSystem, tableName,
                SqlStringHelper.WhereFieldEqual(fieldName,fieldValue,true));
            if (dataSet == null || dataSet.Tables[0] == null || dataSet.Tables[0].Rows.Count <= 0)
            {
                return null;
            }

            return dataSet.Tables[0].Rows[0];
        }
    }

}
