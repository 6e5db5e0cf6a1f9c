/*
 * Defines plain snapshot classes for memory databases and their tables, plus a helper that
 * converts an IntKeyMemoryTable to and from a MemoryTable_Persist. Row data is stored either as a
 * jagged string array for JSON or as one Base64 string of binary data. The binary form holds an
 * Int32 row count followed by each row's field values as BinaryWriter strings in schema order,
 * with no field names. Reading therefore depends on the persisted schema having the same fields in
 * the same order, and each value is parsed back by its field's DbType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.Database.Memory
{
    public class MemoryDatabaseGroup_Persist
    {
        public MemoryDatabase_Persist[] Databases;
    }

    public class MemoryDatabase_Persist
    {
        public string Name = "";
        public MemoryTable_Persist[] Tables;
    }
    //持久化及XML序列化用来描述MemoryTable,包括表结构及数据
    public class MemoryTable_Persist
    {
        public string Name = "";
        public string KeyField = "";
        public MemoryTableType Type;
        public MemoryTableLogType LogType;
        //级联操作的子表
        public string[] SubTables;
        //存储域的字段列表
        public FieldSchema[] FieldSchemas;
        //字段固定的时候可以用数组（比如Meta字段），可以用Json或者xml序列化
        public string[][] DataRows;
        //存储时的二进制字符串，Json存储时不需要
        public string DataRowString = "";
    }

    //内存数据表的持久化的静态辅助工具类
    public class MemoryTablePersistHelper
    {
        //备份表格是，带着全部的数据一起导出，肯定是一个全外存数据表
        //建议Json方式用在行数很少的情况下，要不然性能会比较差
        //二进制导出用在大数据额是比较适合的
        public static MemoryTable_Persist CreateBackupTable(IntKeyMemoryTable table, bool isForJson)
        {
            MemoryTable_Persist backTable = new MemoryTable_Persist();
            backTable.Name = table.Name;
            backTable.Type = table.Type;
            backTable.LogType = table.LogType;

            // Copies SubTables and clones the schemas so the backup shares no lists or schema
            // objects with the live table.
            backTable.SubTables = new List<string>(table.SubTables).ToArray();
            backTable.FieldSchemas = FieldSchema.SchemasFromClone(table.FieldSchemas).ToArray();
            backTable.KeyField = table.KeyField;

            // Fills exactly one of DataRows or DataRowString. Both paths only read the uncloned
            // stored rows.
            if (isForJson)
            {
                backTable.DataRows = DataRowsToStringArray(backTable.FieldSchemas.Length, table.EnumRowsNoClone());
            }
            else
            {
                backTable.DataRowString = WriteDataRowsToBase64(backTable.FieldSchemas.Length, table.EnumRowsNoClone());
            }
            return backTable;
        }

        //从备份或持久化数据中创建出一个表格
        public static IntKeyMemoryTable CreateTable(MemoryTable_Persist persistTable)
        {
            // The new list holds the same FieldSchema objects, so RestoreSysType acts on
            // persistTable's schemas themselves.
            FieldSchema.RestoreSysType(new List<FieldSchema>(persistTable.FieldSchemas));
            List<DataRowEdit> dataRows;
            // A non-empty binary string takes priority, and DataRows is read only when it is
            // empty.
            if (!string.IsNullOrEmpty(persistTable.DataRowString))
            {
                dataRows = ReadDataRowsFromBase64(persistTable.FieldSchemas, persistTable.DataRowString);
            }
            else
            {
                dataRows = DataRowsFromStringArray(persistTable.FieldSchemas, persistTable.DataRows);
            }
            // Create clones the schemas and rows and raises the key counter past the largest
            // stored key.
            IntKeyMemoryTable memTable = IntKeyMemoryTable.Create(persistTable.Name, persistTable.KeyField, new List<FieldSchema>(persistTable.FieldSchemas), dataRows);
            memTable.LogType = persistTable.LogType;

            // SubTables must not be null, because the List constructor rejects a null collection.
            memTable.SubTables = new List<string>(persistTable.SubTables);
            return memTable;
        }
        private static string[][] DataRowsToStringArray(int fieldCount, List<DataRowEdit> dataRows)
        {
            List<string[]> rowArray = new List<string[]>();
            for (int i = 0; i < dataRows.Count; i++)
            {
                List<string> row = new List<string>();
                for (int k = 0; k < fieldCount; k++)
                {
                    // Each of the first fieldCount values is written as its ToSafeString text in
                    // schema position order.
                    string strVal = dataRows[i].GetAtIndex(k).ToSafeString();   
                    row.Add(strVal);
                }
                rowArray.Add(row.ToArray());
            }
            return rowArray.ToArray();
        }
        private static List<DataRowEdit> DataRowsFromStringArray(FieldSchema[] fieldSchemas, string[][] rowArray)
        {
            List<DataRowEdit> dataRows = new List<DataRowEdit>();
            DataRowEdit emptyRow = DataRowEdit.CreateFromFieldSchemas(new List<FieldSchema>(fieldSchemas));
            int count = rowArray.Length;
            for (int i = 0; i < count; i++)
            {
                DataRowEdit dataRow = DataRowEdit.CreateFromDataRow(emptyRow, false);
                string[] row = rowArray[i];
                // Loops over the stored row's length, so a shorter row leaves its remaining fields
                // at the blank row's values.
                for (int k = 0; k < row.Length; k++)
                {
                    string strVal = row[k];
                    // Text is turned back into a typed value by the field's DbType.
                    dataRow.SetAtIndex(k, DbTypeConvert.ParseValueByDbType(fieldSchemas[k].DbType, strVal));
                }
                dataRows.Add(dataRow);
            }
            return dataRows;
        }

        //注意所有的字段是不需要Name,在数据库中也不需要记录字段，只需要枚举值即可
        //因为重启后字段是需要动态创建的
        private static string WriteDataRowsToBase64(int fieldCount, List<DataRowEdit> dataRows)
        {
            return Convert.ToBase64String(DataRowsToBytes(fieldCount, dataRows));
        }

        private static byte[] DataRowsToBytes(int fieldCount, List<DataRowEdit> dataRows)
        {
            System.IO.MemoryStream lvMs = new System.IO.MemoryStream();
            System.IO.BinaryWriter lvW = new System.IO.BinaryWriter(lvMs, Encoding.UTF8);
            // The row count comes first so the reader knows how many rows follow.
            lvW.Write(dataRows.Count);
            for (int i = 0; i < dataRows.Count; i++)
            {
                DataRowEdit dataRow = dataRows[i];
                for (int k = 0; k < fieldCount; k++)
                {
                    string strVal = dataRow.GetAtIndex(k).ToSafeString();
                    // BinaryWriter writes each string with a length prefix in UTF-8, so values may
                    // contain any characters.
                    lvW.Write(strVal);
                }
            }
            return StorageHelper.StreamToBytes(lvMs);
        }
        //从Base64字符串中恢复成一个表格，不能自动判断格式，需要给出表格的字段schema格式
        private static List<DataRowEdit> ReadDataRowsFromBase64(FieldSchema[] fieldSchemas, string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                return new List<DataRowEdit>();
            }
            // Convert.FromBase64String throws on text that is not valid Base64.
            byte[] bytes = Convert.FromBase64String(base64String);
            return DataRowsFromBytes(fieldSchemas, bytes);
        }
        private static List<DataRowEdit> DataRowsFromBytes(FieldSchema[] fieldSchemas, byte[] data)
        {
            System.IO.BinaryReader lvR = new System.IO.BinaryReader(StorageHelper.ByteToStream(data), Encoding.UTF8);
            // Reads exactly fieldSchemas.Length strings per row. A schema whose field count
            // differs from the one used when writing misaligns every row after the first.
            int rowCount = lvR.ReadInt32();
            List<DataRowEdit> dataRows = new List<DataRowEdit>();
            DataRowEdit emptyRow = DataRowEdit.CreateFromFieldSchemas(new List<FieldSchema>(fieldSchemas));
            for (int i = 0; i < rowCount; i++)
            {
                DataRowEdit dataRow = DataRowEdit.CreateFromDataRow(emptyRow, false);
                for (int k = 0; k < fieldSchemas.Length; k++)
                {
                    string strVal = lvR.ReadString();
                    dataRow.SetAtIndex(k, DbTypeConvert.ParseValueByDbType(fieldSchemas[k].DbType, strVal));
                }
                dataRows.Add(dataRow);
            }
            return dataRows;
        }
    }
}
