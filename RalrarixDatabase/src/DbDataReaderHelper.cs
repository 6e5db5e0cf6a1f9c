/*
 * Runs SELECT queries through DbExecuteHelper and either hands back the open DbDataReader or moves
 * rows into IDbRowPersist objects. Where the Open overloads are not given a field list or filter,
 * they use SqlStringHelper.FieldListAll and SqlStringHelper.WhereTrue, and they leave closing the
 * reader to the caller. The LoadRowPersist overloads that take an IDbSystem close the reader
 * themselves. Each row reaches its persist object through a DbRowDataReader wrapped around the
 * reader at its current record.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using Ralrarix.Kernel;


namespace Ralrarix.Database
{
    public class DbDataReaderHelper
    {
        public static DbDataReader Open(IDbSystem dbSystem, string tableName, string fieldList, string where)
        {
            string sql = SqlStringHelper.Select(tableName, fieldList, where);
            return DbExecuteHelper.ExecuteReader(dbSystem, sql);
        }
        public static DbDataReader Open(IDbSystem dbSystem, string tableName, string where)
        {
            return DbDataReaderHelper.Open(dbSystem, tableName, SqlStringHelper.FieldListAll, where);
        }

        public static DbDataReader Open(IDbSystem dbSystem, string tableName)
        {
            return DbDataReaderHelper.Open(dbSystem, tableName, SqlStringHelper.FieldListAll, SqlStringHelper.WhereTrue);
        }

        /// <summary>
        /// Loads only the first result row, and closes the reader afterwards whatever the outcome.
        /// </summary>
        public static bool LoadRowPersist(IDbSystem dbSystem, string sqlSelect, IDbRowPersist dbRowPersist)
        {
            DbDataReader dataReader = DbExecuteHelper.ExecuteReader(dbSystem, sqlSelect);
            bool ret = DbDataReaderHelper.LoadRowPersist(dataReader, dbRowPersist);
            if (dataReader != null)
            {
                dataReader.Close();
            }
            return ret;
        }

        public static bool LoadRowPersist(IDbSystem dbSystem, string tableName, string fieldName, string fieldValue, IDbRowPersist dbRowPersist)
        {
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll,
                        SqlStringHelper.WhereFieldEqual(fieldName, fieldValue, true));
 
            return DbDataReaderHelper.LoadRowPersist(dbSystem, sql, dbRowPersist);
        }

        /// <summary>
        /// Advances the reader one record, so repeated calls walk the result set. A false result
        /// means end of data, a null reader or a null target.
        /// </summary>
        public static bool LoadRowPersist(DbDataReader dataReader, IDbRowPersist dbRowPersist)
        {
            if (dbRowPersist == null)
            {
                return false;
            }
            if (dataReader != null && dataReader.Read())
            {
                dbRowPersist.Load(new DbRowDataReader(dataReader));
                return true;
            }

            return false;
        }

        public static List<T> LoadRowPersists<T>(IDbSystem dbSystem, string tableName)
        {
            return DbDataReaderHelper.LoadRowPersists<T>(dbSystem, tableName, SqlStringHelper.WhereTrue);
        }

        /// <summary>
        /// T needs a public parameterless constructor and must implement IDbRowPersist, otherwise
        /// the cast throws. One instance is made per row, plus one more that is discarded when Read
        /// reports the end. The finally block closes the reader even when a cast or Load throws.
        /// </summary>
        public static List<T> LoadRowPersists<T>(IDbSystem dbSystem, string tableName, string where)
        {
            string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, where);
            List<T> ret = new List<T>();
            DbDataReader dataReader = DbExecuteHelper.ExecuteReader(dbSystem, sql);
            try
            {
                if (dataReader != null)
                {
                    while (true)
                    {
                        T x = (T)Activator.CreateInstance(typeof(T));
                        IDbRowPersist dbRowPersist = (IDbRowPersist)x;
                        bool ok = LoadRowPersist(dataReader, dbRowPersist);
                        if (ok)
                        {
                            ret.Add(x);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            return ret;
        }
    }
}
