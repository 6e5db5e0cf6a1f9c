/*
 * Presents a DataRow as an IDbRow, reading and writing fields by index or by name.
 */
using System;

using System.Data;


namespace Ralrarix.Database
{
    public class DbRowDataRow : IDbRow
    {
        DataRow dataRow;

        public DbRowDataRow(DataRow dataRow)
        {
            this.dataRow = dataRow;
        }

        public object this[int index]
        {
            get
            {
                return dataRow[index];
            }
            set
            {
                try
                {
                    // DataRow needs DBNull.Value for missing data, so null is translated. Any
                    // failure on assignment, such as a bad index or a type the column rejects, is
                    // swallowed and leaves the field unchanged.
                    if (value == null)
                    {
                        dataRow[index] = DBNull.Value;
                    }
                    else
                    {
                        dataRow[index] = value;
                    }
                }
                catch
                { }
            }
        }

        public object this[string name]
        {
            // Reads are not guarded: an unknown name throws to the caller.
            get
            {
                return dataRow[name];
            }
            set
            {
                try
                {
                    if (value == null)
                    {
                        dataRow[name] = DBNull.Value;
                    }
                    else
                    {
                        dataRow[name] = value;
                    }
                }
                catch
                { }
            }
        }
    }
}
