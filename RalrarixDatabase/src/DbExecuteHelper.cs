/*
 * Runs SQL text through an IDbSystem, which supplies either a prepared command or an adapter with
 * its command builder. Exceptions from preparing or executing are not caught here and reach the
 * caller.
 */
using System.Data;
using System.Data.Common;


namespace Ralrarix.Database
{
    public class DbExecuteHelper
    {
        /// <summary>
        /// Returns true whenever execution finishes; a failure shows only as an exception.
        /// </summary>
        public static bool ExecuteNonQuery(IDbSystem dbSystem, string sql)
        {
            DbCommand dbCommand;

            dbSystem.PrepareCommand(sql, out dbCommand);

            dbCommand.ExecuteNonQuery();

            return true;
        }

        /// <summary>
        /// The caller owns the returned reader and must close it.
        /// </summary>
        public static DbDataReader ExecuteReader(IDbSystem dbSystem, string sql)
        {
            DbCommand dbCommand;

            dbSystem.PrepareCommand(sql, out dbCommand);

            return dbCommand.ExecuteReader();
        }

        public static DataSet ExecuteDataSet(IDbSystem dbSystem, string sql)
        {
            DataAdapter adapter;
            DbCommandBuilder cmdBuilder;

            dbSystem.PrepareAdapter(sql, out adapter, out cmdBuilder);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet);
            return dataSet;
        }

        /// <summary>
        /// Also hands back the adapter, so the caller can later push edits to the first table with
        /// adapter.Update. Tables[0] throws if the query filled no table.
        /// </summary>
        public static DataSet ExecuteDataSet(IDbSystem dbSystem, string sql, out DataAdapter adapter, out DataTable dataTable)
        {
            adapter = null;
            dataTable = null;
            DataSet dataSet = new DataSet();

            DbCommandBuilder cmdBuilder;
            dbSystem.PrepareAdapter(sql, out adapter, out cmdBuilder);
            adapter.Fill(dataSet);
            dataTable = dataSet.Tables[0];

            return dataSet;
        }

        public static DataTable ExecuteDataTable(IDbSystem dbSystem, string sql)
        {
            DataSet dataSet = DbExecuteHelper.ExecuteDataSet(dbSystem, sql);

            if (dataSet != null)
            {
                return dataSet.Tables[0];
            }

            return null;
        }
    }

}
