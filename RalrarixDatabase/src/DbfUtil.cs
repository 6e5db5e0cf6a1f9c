/*
 * Creates dBase table files and copies data into them through the Jet OLE DB provider. A DBF's
 * table name is its file name without extension. The schema text comes from FieldSchema entries
 * mapped with DbTypeConvert, and CreateDbfFile runs a CREATE TABLE against the file's folder.
 * DbTableHelper.CopyData then moves the rows over an OleDbDbSystem connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;


namespace Ralrarix.Database
{
    public class DbfUtil
    {
        public static void CreateDbfFile(string destFileName, List<FieldSchema> schemas)
        {
            string strSchema = FormDbfSchema(schemas);
            CreateDbfFile(destFileName, strSchema);
        }

        public static void CreateDbfFile(string destFileName, string tableSchema)
        {
     
            try
            {
                // An existing file is deleted first, so its data is lost even if creation then
                // fails.
                if (File.Exists(destFileName))
                {
                    File.Delete(destFileName);
                }
                string directoryName = Path.GetDirectoryName(destFileName);
                string shortName = Path.GetFileNameWithoutExtension(destFileName);
                // With dBase IV, the Data Source is a folder and each file in it is a table. That
                // is why the directory and the bare file name are used separately.
                string connString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                   "Data Source=" + directoryName + ";" +
                   "Extended Properties=dBase IV";
                using (OleDbConnection conn = new OleDbConnection(connString))
                {
                    conn.Open();
                    OleDbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "create table " + shortName + tableSchema;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies through CopyTableToDbf with the IDbSystem argument, which builds the DBF from the
        /// source schema before copying.
        /// </summary>
        public static void CopyMdbTableToDbf(string srcMdbFileName, string srcTableName,
            string destDbFileName)
        {
            OleDbConnection conn = OleDbUtil.OpenConnection(srcMdbFileName);
            if (conn != null)
            {
                CopyTableToDbf(new OleDbDbSystem(conn), srcTableName, destDbFileName);
            }
            OleDbUtil.CloseConnection(conn);                        
        }

        public static void CopyTableToDbf(DataTable srcTable, string destFileName, List<string> fieldNames, Kernel.ILongTaskListener listener = null)
        {
            string tableName = Path.GetFileNameWithoutExtension(destFileName);

            OleDbConnection conn = OleDbUtil.OpenConnection(destFileName);
            DbTableHelper.CopyData(new OleDbDbSystem(conn), tableName, srcTable, fieldNames,listener);          
            OleDbUtil.CloseConnection(conn);
        }

        /// <summary>
        /// Order matters: the file is created from the source schema before a connection to it is
        /// opened and the rows are copied.
        /// </summary>
        public static void CopyTableToDbf(IDbSystem srcDbSystem, string srcTableName, string destFileName)
        {
            List<FieldSchema> schemas = DbTableHelper.EnumSchema(srcDbSystem,srcTableName);

            string strSchema = FormDbfSchema(schemas);
            CreateDbfFile(destFileName, strSchema);
            string tableName = Path.GetFileNameWithoutExtension(destFileName);
            OleDbConnection conn = OleDbUtil.OpenConnection(destFileName);
            DbTableHelper.CopyData(new OleDbDbSystem(conn), tableName, srcDbSystem, srcTableName, null);
            
            OleDbUtil.CloseConnection(conn);
        }      

        /// <summary>
        /// Joins the entries as name type null, separated by commas, then passes the list to
        /// BracketConditon; CreateDbfFile appends the result directly after the table name. For
        /// fields id and code, the inner text is id T1 null,code T2 null, where T1 and T2 come from
        /// ToFoxDbfType.
        /// </summary>
        public static string FormDbfSchema(List<FieldSchema> schemas)
        {
            string strSchema = "";
            int schemaNum = schemas.Count;
            for (int i = 0; i < schemaNum; i++)
            {
                FieldSchema schema = schemas[i];
                string strType = DbTypeConvert.ToFoxDbfType(schema.DbType);
                strSchema += schema.Name + " " + strType + " null";
                if (i != schemaNum - 1)
                {
                    strSchema += ",";
                }
            }
            strSchema = SqlStringHelper.BracketConditon(strSchema);

            return strSchema;
        }
    }

}
