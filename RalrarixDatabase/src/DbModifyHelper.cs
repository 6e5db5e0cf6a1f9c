/*
 * Inserts and edits table rows by loading a DataSet through a DataAdapter and command builder from
 * IDbSystem, changing rows in memory, and pushing the changes back with adapter.Update. Each
 * DataSet-based method follows the same order: PrepareUpdateInfo to select and fill, edit
 * Tables[0], Update, then Close to dispose. ModifyOneField instead sends a single UPDATE
 * statement.
 */
using System;

using System.Data;
using System.Data.Common;
using System.Data.OleDb;


namespace Ralrarix.Database
{
    public class DbModifyHelper
    {
        /// <summary>
        /// Always returns true; errors from adapter.Update propagate to the caller's catch.
        /// </summary>
        private static bool Update(DataUpdateInfo updateInfo)
        {
            if (updateInfo != null)
            {
                updateInfo.Update();
            }          

            return true;
        }

        private static void Close(DataUpdateInfo updateInfo)
        {
            if (updateInfo != null)
            {
                updateInfo.Dispose();
            }              
        }

        /// <summary>
        /// Bundles the filled DataSet with the adapter and command builder that PrepareAdapter
        /// returned together for the same SELECT.
        /// </summary>
        internal class DataUpdateInfo : IDisposable
        {
            internal DataSet dataSet;
            internal DataAdapter adapter;
            internal DbCommandBuilder commandBuilder;

            public void Update()
            {
                if (adapter != null && dataSet != null)
                {
                    adapter.Update(dataSet);
                    // AcceptChanges marks the written rows unchanged, so a second Update would not
                    // send them again.
                    dataSet.AcceptChanges();
                }
            }

            public void Dispose()
            {
                if (dataSet != null)
                {
                    dataSet.Dispose();
                }
                adapter = null;
                commandBuilder = null;
            }
        }
        /// <summary>
        /// The inserting methods use this overload. The filled DataSet gives them the column
        /// layout, and the adapter supplies the commands for new rows.
        /// </summary>
        private static DataUpdateInfo PrepareUpdateInfo(IDbSystem dbSystem, string tableName)
        {
            return PrepareUpdateInfo(dbSystem, tableName, SqlStringHelper.WhereFalse);
        }
        /// <summary>
        /// Selects all columns matching sqlWhere. Any failure in building, preparing or filling
        /// disposes what exists and returns null, which every caller turns into false.
        /// </summary>
        private static DataUpdateInfo PrepareUpdateInfo(IDbSystem dbSystem, string tableName, string sqlWhere)
        {
            DataUpdateInfo updateInfo = null;
            try
            {
                updateInfo = new DataUpdateInfo();
                updateInfo.dataSet = new DataSet();
                string sql = SqlStringHelper.Select(tableName, SqlStringHelper.FieldListAll, sqlWhere);
             
                dbSystem.PrepareAdapter(sql, out updateInfo.adapter, out updateInfo.commandBuilder);

                updateInfo.adapter.Fill(updateInfo.dataSet);
            }
            catch
            {
                Close(updateInfo);
                return null;
            }

            return updateInfo;
        }


        /// <summary>
        /// Each element of valueMutilRow must itself be an object[] holding values in the table's
        /// column order. Any other element makes the foreach cast throw and the method return
        /// false.
        /// </summary>
        public static bool AddMutilRow(IDbSystem dbSystem, string tableName, object[] valueMutilRow)
        {          
            DataUpdateInfo updateInfo = PrepareUpdateInfo(dbSystem, tableName);

            if (updateInfo == null)
            {
                return false;
            }
            try
            {
                foreach (object[] myRow in valueMutilRow)
                {
                    updateInfo.dataSet.Tables[0].Rows.Add(myRow);
                }

                Update(updateInfo);

                Close(updateInfo);
            }
            catch
            {
                return false;
            }


            return true;
        }

        public static bool AddOneRow(IDbSystem dbSystem, string tableName, object[] valueOneRow)
        {
            DataUpdateInfo updateInfo = PrepareUpdateInfo(dbSystem,tableName);

            if (updateInfo == null)
            {
                return false;
            }

            try
            {
                // Values go in by column position, and Update runs only when GetChanges reports
                // pending rows.
                updateInfo.dataSet.Tables[0].Rows.Add(valueOneRow);
                if (updateInfo.dataSet.GetChanges() != null)
                {
                    Update(updateInfo);
                }

                Close(updateInfo);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool AddOneRow(IDbSystem dbSystem, string tableName, DataRow drSrc)
        {
            DataUpdateInfo updateInfo = PrepareUpdateInfo(dbSystem, tableName);

            if (updateInfo == null)
            {
                return false;
            }
            DataRow dr = updateInfo.dataSet.Tables[0].NewRow();
            dr.BeginEdit();
            // ItemArray copies values by position, so drSrc's columns must line up with the target
            // table's columns in order and count.
            dr.ItemArray = drSrc.ItemArray;
            dr.EndEdit();
            try
            {
                updateInfo.dataSet.Tables[0].Rows.Add(dr);
                Update(updateInfo);
                Close(updateInfo);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only the first row matching strWhere changes. valueOneRow fills columns from index 0,
        /// leaving later columns as they were. With no matching row, Rows[0] throws and the method
        /// returns false.
        /// </summary>
        public static bool ModifyOneRow(IDbSystem dbSystem, string tableName, object[] valueOneRow,string strWhere)
        {
            DataUpdateInfo updateInfo = PrepareUpdateInfo(dbSystem, tableName, strWhere);

            if (updateInfo == null)
            {
                return false;
            }

            DataColumnCollection myDataColums = updateInfo.dataSet.Tables[0].Columns;

            try
            {
                DataRow row = updateInfo.dataSet.Tables[0].Rows[0];
                row.BeginEdit();

                for (int i = 0; i <= valueOneRow.Length - 1; i++)
                {
                    row[i] = valueOneRow[i];
                }

                row.EndEdit();
                Update(updateInfo);

                Close(updateInfo);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool ModifyOneRow(IDbSystem dbSystem, DataRow dvalue, string strWhere)
        {
            // The target table name is taken from the DataSetName of the row's DataSet, so that
            // DataSet must be named after the table.
            string tableName = dvalue.Table.DataSet.DataSetName;

            DataUpdateInfo updateInfo = PrepareUpdateInfo(dbSystem, tableName, strWhere);

            if (updateInfo == null)
            {
                return false;
            }

            DataColumnCollection myDataColums = updateInfo.dataSet.Tables[0].Columns;


            try
            {
                DataRow row = updateInfo.dataSet.Tables[0].Rows[0];
                row.BeginEdit();

                for (int i = 0; i < dvalue.ItemArray.Length; i++)
                {
                    row[i] = dvalue[i];
                }

                row.EndEdit();
                Update(updateInfo);

                Close(updateInfo);
            }
            catch (Exception ex)
            {
                string errinfo = ex.Message;
                return false;
            }

            return true;
        }

        public static bool ModifyOneField(IDbSystem dbSystem, string tableName, string strField, object FieldValue, string strWhere)
        {
            string strcmd = "";
            // Doubling single quotes keeps the value inside its SQL literal, so O'Brien becomes
            // 'O''Brien'. The value is always written as quoted text, and an empty strWhere
            // updates every row of the table.
            string safeValue = (FieldValue != null && FieldValue.ToString() != null) ? FieldValue.ToString().Replace("'", "''") : null;

            if (strWhere != "")
                strcmd = " Update " + tableName + " Set " + strField + "='" + safeValue + "' where " + strWhere;
            else
                strcmd = " Update " + tableName + " Set " + strField + "='" + safeValue + "'";


            return DbExecuteHelper.ExecuteNonQuery(dbSystem, strcmd);
        }
    }

}
