/*
 * Collects one column's values from a query into a list and derives a maximum or a last value from
 * them. Every path fills a DataSet through DbExecuteHelper and returns an empty list when the
 * first table has no rows. Otherwise it reads the column row by row, skipping rows whose lookup
 * throws.
 */
using System;
using System.Collections.Generic;

using System.Data;


namespace Ralrarix.Database
{
    public class DbFieldValueHelper
    {
        /// <summary>
        /// Takes column 0 of each row, whatever the query selects.
        /// </summary>
        public static List<object> EnumFieldValues(IDbSystem dbSystem, string sqlSelect)
        {
            List<object> fieldValues = new List<object>();
            DataSet dataSet = DbExecuteHelper.ExecuteDataSet(dbSystem, sqlSelect);
            if (dataSet == null || dataSet.Tables[0] == null)
            {
                return fieldValues;
            }

            if (dataSet.Tables[0].Rows.Count == 0)
            {
                return fieldValues;
            }

            return DbFieldValueHelper.EnumDataRowColFieldValues(dataSet.Tables[0].Rows, 0);
        }

        public static List<object> EnumFieldValues(IDbSystem dbSystem, string tableName, string fieldName)
        {
            return DbFieldValueHelper.EnumFieldValues(dbSystem, tableName, fieldName, SqlStringHelper.WhereTrue);
        }

        /// <summary>
        /// Uses SelectDistinct, so a repeated value appears only once. An empty or null filter
        /// becomes SqlStringHelper.WhereTrue.
        /// </summary>
        public static List<object> EnumFieldValues(IDbSystem dbSystem, string tableName, string fieldName, string where)
        {
           if (string.IsNullOrEmpty(where))
           {
               where = SqlStringHelper.WhereTrue;
           }       

            List<object> fieldValues = new List<object>();
            string sql = SqlStringHelper.SelectDistinct(tableName, fieldName, where);
            DataSet dataSet = DbExecuteHelper.ExecuteDataSet(dbSystem, sql);

            if (dataSet == null || dataSet.Tables[0] == null)
            {
                return fieldValues;
            }

            if (dataSet.Tables[0].Rows.Count == 0)
            {
                return fieldValues;
            }

            return DbFieldValueHelper.EnumDataRowColFieldValues(dataSet.Tables[0].Rows, fieldName);
        }

        private static List<object> EnumDataRowColFieldValues(System.Data.DataRowCollection drs, string fieldName)
        {

            List<object> ls = new List<object>(drs.Count);
            foreach (DataRow row in drs)
            {
                try
                {
                    // A DataRow returns DBNull.Value, not null, for empty fields, so this test
                    // keeps DBNull entries. Only rows whose lookup throws are left out.
                    if (row[fieldName] != null)
                    {
                        ls.Add(row[fieldName]);
                    }
                }
                catch { }
            }
            return ls;
        }

        private static List<object> EnumDataRowColFieldValues(System.Data.DataRowCollection drs, int index)
        {
            List<object> ls = new List<object>(drs.Count);
            foreach (DataRow row in drs)
            {
                try
                {
                    ls.Add(row[index]);
                }
                catch { }
            }
            return ls;
        }

        public static object MaxValueByOneField(IDbSystem dbSystem, string table, string fieldName, string where)
        {
            List<object> values = EnumFieldValues(dbSystem,table,fieldName,where);            
            try
            {
                object max = 0;
                if (values == null)
                {
                    return 0;
                }
                foreach (object value in values)
                {
                    if (Convert.IsDBNull(value))
                    {
                        continue;
                    }
                    if (Convert.ToDouble(value) > Convert.ToDouble(max))
                    {
                        max = value;
                    }
                }
     
                return max;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the final entry of the distinct list, in the order the query delivered it. It
        /// returns null when there is no entry or the lookup fails.
        /// </summary>
        public static object LastValueByOnField(IDbSystem dbSystem, string table, string fieldName, string where)
        {
            List<object> values = EnumFieldValues(dbSystem, table, fieldName, where);

            try
            {
                if (values != null && values.Count > 0)
                {
                    return values[values.Count - 1];
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }

}
