/*
 * Reads query results one row at a time into IDbRowPersist objects. Query replaces any open
 * reader, NextRow advances it, and Close or Dispose releases it. NextRow loads the current record
 * through one DbRowDataReader kept for the whole result. Close can be called repeatedly.
 */
using System;

using System.Data.Common;
using System.Data.OleDb;


namespace Ralrarix.Database
{
    public class DbPersistDataReader : IDbTableReader, IDisposable
    {
        IDbSystem dbSystem;
        DbDataReader dataReader;
        DbRowDataReader dbRowDataReader;

        public DbPersistDataReader(IDbSystem dbSystem)
        {
            this.dbSystem = dbSystem;
        }

        public bool Query(string sqlSelect)
        {
            this.Close();
            dataReader = DbExecuteHelper.ExecuteReader(dbSystem, sqlSelect);
            dbRowDataReader = new DbRowDataReader(dataReader);
            // True only when a reader was produced. NextRow then returns false once the rows run
            // out.
            return (dataReader != null);
        }

        public bool NextRow(IDbRowPersist dbRowPersist)
        {
            if (dbRowPersist == null)
            {
                return false;
            }
            if (dataReader != null && dataReader.Read())
            {
                dbRowPersist.Load(dbRowDataReader);
                return true;
            }

            return false;
        }

        public void Close()
        {
            if (dataReader != null)
            {
                dataReader.Close();
                dataReader = null;
                dbRowDataReader = null;
            }
        }

        public void Dispose()
        {
            this.Close();
        }
    }
}
