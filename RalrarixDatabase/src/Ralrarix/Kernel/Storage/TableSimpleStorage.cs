/*
 * Stores named byte blobs in a database table with name, size and data columns. TableSimpleStorage
 * creates the table when it is missing and works through a DbTableStringKey keyed on name.
 * TableSimpleStorageRow moves one blob between a row and memory through IDbRowPersist.
 */
using System;
using System.Collections.Generic;

using Ralrarix.Database;
using Ralrarix.Kernel;


namespace Ralrarix.Kernel.Storage
{
    class TableSimpleStorageFields
    {
        public static string Name = "name";
        public static string Size = "size";
        public static string Data = "data";

        public TableSimpleStorageFields()
        { }
    }

    class TableSimpleStorageRow : IDbRowPersist
    {
        public int Size;
        public byte[] Data;
        public string Name = "";

        public object GetKeyValue()
        {
            return this.Name;
        }

        /// <summary>
        /// The name is written only into a row whose name is still empty, so modifying an existing
        /// row never changes its key. Size and data are always written.
        /// </summary>
        public bool Save(IDbRow dbRow)
        {
            if (dbRow[TableSimpleStorageFields.Name] == null ||
                string.IsNullOrEmpty(dbRow[TableSimpleStorageFields.Name].ToString()))
            {
                dbRow[TableSimpleStorageFields.Name] = this.Name;
            }
            dbRow[TableSimpleStorageFields.Size] = this.Size;
            dbRow[TableSimpleStorageFields.Data] = this.Data;
            return true;
        }

        /// <summary>
        /// A DBNull size or data makes the conversion or cast throw, which ReadData turns into
        /// null.
        /// </summary>
        public bool Load(IDbRow dbRow)
        {
            this.Name = dbRow[TableSimpleStorageFields.Name].ToString();
            this.Size = Convert.ToInt32(dbRow[TableSimpleStorageFields.Size]);
            this.Data = (byte[])dbRow[TableSimpleStorageFields.Data];
            return true;
        }
    }

    public class TableSimpleStorage : StorageRoot, ISimpleStorage
    {
        private DbTableStringKey m_storageTable;
        private IDbSystem m_dbSystem;
        private string m_tableName;

        /// <summary>
        /// readOnly is stored in the inherited _readOnly field, and the table is checked or created
        /// right away.
        /// </summary>
        public TableSimpleStorage(IDbSystem dbSystem, string tableName, bool readOnly)
        {
            m_dbSystem = dbSystem;
            m_tableName = tableName;
            _readOnly = readOnly;
            this.CheckTable();
        }

        /// <summary>
        /// Runs its work once per instance: after m_storageTable is set, it returns at once. A
        /// missing table is created with name as a 255-character primary key and data as
        /// varbinary(max), which is SQL Server column syntax.
        /// </summary>
        private bool CheckTable()
        {
            if (m_storageTable != null)
            {
                return true;
            }

            bool isCreate = false;
            if (!DbTableHelper.IsTableExists(m_dbSystem, m_tableName))
            {
                isCreate = true;
            }

            if (isCreate)
            {
                DbTableHelper.RemoveTable(m_dbSystem, m_tableName);
                string createCommand = "";
                createCommand = TableSimpleStorageFields.Name + " varchar(255) PRIMARY KEY, "  +
                    TableSimpleStorageFields.Size + " int , " +
                    TableSimpleStorageFields.Data + " varbinary(max) ";
                DbTableHelper.CreateTable(m_dbSystem, m_tableName, createCommand);
            }
            m_storageTable = new DbTableStringKey(m_dbSystem, m_tableName, TableSimpleStorageFields.Name);

            return true;
        }

        public byte[] ReadData(string dataName)
        {
            try
            {
                TableSimpleStorageRow row = new TableSimpleStorageRow();

                if (m_storageTable.LoadRow(dataName, row))
                {
                    // The result has row.Size bytes, with the stored bytes copied to its start. A
                    // missing row gives null, and any failure, such as stored data longer than
                    // Size, also gives null.
                    byte[] data = new byte[row.Size];
                    Array.Copy(row.Data, data, row.Data.Length );
                    return data;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public bool WriteData(string dataName, byte[] dataBuf)
        {
            try
            {
                if (dataBuf == null)
                {
                    return false;
                }
                int size = dataBuf.Length;

                TableSimpleStorageRow row = new TableSimpleStorageRow();
                row.Name = dataName;
                row.Size = size;
                row.Data = new byte[size];
                // The buffer is copied, so later changes by the caller do not reach the stored
                // row.
                Array.Copy(dataBuf, row.Data, size);

                if (m_storageTable.IsExist(dataName))
                {
                    m_storageTable.ModifyRow(dataName, row);
                }
                else
                {
                    m_storageTable.AddRow(row);
                }

                // An empty buffer is still stored, but the method reports false for it.
                return (size > 0);
            }
            catch
            {
                return false;
            }
        }

        public bool Remove(string dataName)
        {
            try
            {
                m_storageTable.RemoveRow(dataName);
                return true;
            }
            catch
            {
                return false;
            }
        }


        public List<string> EnumDatas()
        {
            return m_storageTable.EnumKeys();
        }
    }

}
