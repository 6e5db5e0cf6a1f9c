/*
 * Copies a source table into a new destination table keyed by a sequential geoNo column.
 * CreateDestTable drops and recreates the destination with only geoNo, then appends the source's
 * fields from its schema. ImportGeoTableData calls it, reads all source rows, and copies them into
 * new destination rows by field name. It writes them out in batches through a DataAdapter that is
 * reopened after each batch.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Ralrarix.Kernel;


namespace Ralrarix.Database
{
    public class DbGeoTableHelper : DbTableHelper
    {
        public static bool CreateGeoTable(IDbSystem dbSystem, string tableName)
        {
            // 地理属性表
           string sqlCreate = "CREATE TABLE " + SqlStringHelper.BracketName(tableName) + " ([geoNo] integer NOT NULL,PRIMARY KEY(geoNo))";
            // geoNo is an integer primary key, so each imported row needs a distinct number.
            return DbExecuteHelper.ExecuteNonQuery(dbSystem, sqlCreate);
        }

        public static bool CreateDestTable(IDbSystem destDbSystem, string destTableName, IDbSystem srcDbSystem,string srcTableName,
            out List<string> fieldNames)
        {
            // fieldNames starts empty so the out value is set even when an exception returns false
            // early.
            fieldNames = new List<string>();
            try
            {
                // Any existing destination table is removed first, so its contents are lost.
                RemoveTable(destDbSystem, destTableName);
                CreateGeoTable(destDbSystem, destTableName);
                DatabaseDebug.ShowMessage(srcDbSystem + "---" + srcTableName);
                List<FieldSchema> schemas = EnumSchema(srcDbSystem, srcTableName);
                DatabaseDebug.ShowMessage("List<DbFieldSchema> count ---" + schemas.Count);

                List<string> fieldTypes;
                SchemaToNameTypes(schemas, out fieldNames, out fieldTypes);

                AppendFields(destDbSystem, destTableName, fieldNames, fieldTypes);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool ImportGeoTableData(IDbSystem destDbSystem, string destTableName, IDbSystem srcDbSystem, string srcTableName,
            Kernel.LongTaskEventHandler eventHandler)
        {
            int StepNum = 1000; // 每处理1000个数据

            try
            {
                // 复制数据表结构
                List<string> fieldNames;
                if (!CreateDestTable(destDbSystem, destTableName, srcDbSystem, srcTableName, out fieldNames))
                {
                    return false;
                }               

                // 以只读方式打开原表，访问数据               
                DataTable dataTable = OpenTableRead(srcDbSystem, srcTableName);
                if (dataTable == null)
                {
                    return false;
                }
                // 以可写方式打开目标表，追加数据
                DataAdapter adapter;
                DataTable table;
                DataSet dstDataSet = OpenTableWrite(destDbSystem, destTableName, out adapter, out table);
                if (table == null || dstDataSet == null)
                {
                    return false;
                }

                string msg = "Import attr ";
                int total = dataTable.Rows.Count;
                // geoNo is j + 1, numbering rows from 1 in source order. A field missing from
                // either row is skipped, and a row that fails to build is left out while numbering
                // continues.
                for (int j = 0; j < dataTable.Rows.Count; j++)
                {
                    try
                    {
                        DataRow rowSrc = dataTable.Rows[j];
                        DataRow rowDst = table.NewRow();

                        rowDst["geoNo"] = j + 1;
                        foreach (string field in fieldNames)
                        {
                            try
                            {
                                rowDst[field] = rowSrc[field];
                            }
                            catch
                            {
                            }
                        }

                        table.Rows.Add(rowDst);
                    }
                    catch
                    {
                    }

                    // After every 1000th row, the pending rows are written and the destination is
                    // reopened with a fresh adapter and table. For 2500 rows, batches go out after
                    // rows 1000 and 2000, and the last 500 go out with the final Update. The
                    // progress event receives j, which is one less than the count in the message.
                    if ((j + 1) % StepNum == 0)
                    {
                        adapter.Update(dstDataSet);

                        dstDataSet = OpenTableWrite(destDbSystem, destTableName, out adapter, out table);

                        if (eventHandler != null)
                        {
                            msg = "Import attr total :" + total.ToString() + "  current: " + (j + 1).ToString();
                            eventHandler(null, new LongTaskEventArgs(msg, total, j));
                        }
                    }
                }

                adapter.Update(dstDataSet);
                return true;
            }
            catch (Exception exp)
            {
                exp.ToString();
                return false;
            }
        }
    }

}
