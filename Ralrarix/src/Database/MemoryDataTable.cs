/*
 * Keeps a table in memory as a list of field schemas plus a list of DataRowEdit rows made from
 * those schemas, with a case-insensitive map from field name to column index. Every way in
 * rebuilds what it receives: schemas go through FieldSchema.CreateFromSchema, and rows go through
 * NewRow and SetValues. This applies to the constructor, the static factories and AppendRows
 * alike. Search methods turn a field name into an index once and then read each row by position.
 * The data-source methods flatten rows into name-to-value dictionaries for binding.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Database
{
    public class MemoryDataTable:NameObject
    {
        /// <summary>
        /// Field initializers run before this body, so the lists and the name map already exist
        /// here. The name map is built last and only in this constructor, so schemas added later
        /// through FieldSchemas are not found by IndexFromName.
        /// </summary>
        public MemoryDataTable(List<FieldSchema> fieldSchemas, List<DataRowEdit> dataRows=null)
        {
            foreach (FieldSchema schema in fieldSchemas)
            {
                FieldSchemas.Add(FieldSchema.CreateFromSchema(schema));
            }

            if (dataRows != null)
            {
                foreach (DataRowEdit row in dataRows)
                {
                    // Each source row is passed to SetValues on a new row made from this table's
                    // schemas instead of being added itself, so every stored row follows this
                    // table's field layout.
                    DataRowEdit newRow = NewRow();
                    newRow.SetValues(row);
                    Rows.Add(newRow);
                }
            }

            BuildFieldNameHash();
        }
 
        public static MemoryDataTable CreateFromFieldNames(List<string> fieldNames)
        {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            foreach (string fieldName in fieldNames)
            { fieldSchemas.Add(FieldSchema.CreateFromName(fieldName)); }
            return new MemoryDataTable(fieldSchemas);
        }

        /// <summary>
        /// Schemas are built by FieldSchema.CreateFromName from the first row's field names only. A
        /// null or empty list gives a table with no fields and no rows.
        /// </summary>
        public static MemoryDataTable CreateFromDataRows(List<DataRowEdit> dataRows)
        {
            return new MemoryDataTable(FieldSchemasFromDataRows(dataRows), dataRows);
        }

        public static MemoryDataTable CreateFromTable(MemoryDataTable srcDataTable)
        {
            return new MemoryDataTable(srcDataTable.FieldSchemas, srcDataTable.Rows);
        }

        private static List<FieldSchema> FieldSchemasFromDataRows(List<DataRowEdit> dataRows)
        {
            List<FieldSchema> fieldSchemas = new List<FieldSchema>();
            if (dataRows != null && dataRows.Count > 0)
            {
                List<string> fieldNames = dataRows[0].EnumFieldNames();
                foreach (string fieldName in fieldNames)
                { fieldSchemas.Add(FieldSchema.CreateFromName(fieldName)); }
            }
            return fieldSchemas;
        }

        private void BuildFieldNameHash()
        {
            int index = 0;
            foreach (FieldSchema schema in FieldSchemas)
            {
                // Names are stored upper-cased with their position. For example, schemas Id and
                // Name map ID to 0 and NAME to 1, and IndexFromName upper-cases its argument the
                // same way.
                string fieldName = schema.Name.ToUpper();
                _fieldNameHash[fieldName] = index; index++;
            }
        }
 
        public List<DataRowEdit> Rows { get { return _rows; } }
        public List<FieldSchema> FieldSchemas { get {return _fieldSchemas; } }
        private List<DataRowEdit> _rows = new List<DataRowEdit>();

        /// <summary>
        /// 包含了字段信息，并没有加入Rows
        /// </summary>
        public DataRowEdit NewRow()
        {
            return DataRowEdit.CreateFromFieldSchemas(FieldSchemas);
        }

        private List<FieldSchema> _fieldSchemas = new List<FieldSchema>();
        public List<string> EnumFieldNames()
        {
            List<string> results = new List<string>();
            foreach (FieldSchema schema in FieldSchemas)
            { results.Add(schema.Name); }
            return results;
        }

        #region  search

        public bool ContainsField(string fieldName)
        { return IndexFromName(fieldName) >= 0; }

        private Hashtable<string, int> _fieldNameHash = new Hashtable<string,int>();
        /// <summary>
        /// Returns -1 for an unknown name, which ContainsField and the enumerators treat as "no
        /// such field".
        /// </summary>
        public int IndexFromName(string fieldName)
        {
            //忽略大小写比较
            fieldName = fieldName.ToUpper();
            if(_fieldNameHash.ContainsKey(fieldName))
            {
                return _fieldNameHash[fieldName];
            }
            return -1;
        }

        public List<object> EnumValues(string fieldName)
        {
            int index = IndexFromName(fieldName);
            return EnumValuesByIndex(index);
        }

        public List<object> EnumValuesByIndex(int index)
        {
            List<object> results = new List<object>();
            if (index < 0)
            { return results; }

            foreach (DataRowEdit row in Rows)
            {
                results.Add(row.GetAtIndex(index));
            }
            return results;
        }

        /// <summary>
        /// Values whose string form is empty are skipped, and duplicates collapse through the
        /// temporary table's keys. The result is sorted with the default comparer, so T must be
        /// comparable once two or more values are found. An unknown field gives an empty list.
        /// </summary>
        public List<T> EnumDistinctValues<T>(string fieldName)
        where T :class
        {
            int index = IndexFromName(fieldName);
            if (index < 0)
            { return new List<T>(); }
            
            Hashtable<T, int> tempTable = new Hashtable<T, int>();
            foreach (DataRowEdit row in Rows)
            {
                T value = SystemHelper.CastObject<T>(row.GetAtIndex(index));
                if (!string.IsNullOrEmpty(ConvertHelper.ToSafeString(value))
                    && !tempTable.ContainsKey(value))
                {
                    tempTable[value] = 1;
                }
            }
            List<T> results = tempTable.EnumKeys();
            results.Sort();
            return results;
        }

        public DataRowEdit FindRow(string fieldName,string fieldValue)
        {
            int index = IndexFromName(fieldName);
            if (index < 0)
            { return null; }
            foreach (DataRowEdit row in Rows)
            {
                object value = row.GetAtIndex(index);
                // Compares the stored value's string form with fieldValue exactly and returns only
                // the first equal row. Null means no match or an unknown field.
                if (fieldValue == ConvertHelper.ToSafeString(value))
                {
                    return row;
                }
            }
            return null;
        }

        #endregion

        #region C#相关

        public object CreatePropertyObject()
        {
            Hashtable<string, System.Type> fieldNameToType = new Hashtable<string, Type>();            
            foreach (FieldSchema schema in FieldSchemas)
            {
                fieldNameToType.Add(schema.Name, schema.SysType);
            }
            return DataSourceHelper.CreatePropertyObject(fieldNameToType); 
        }

        /// <summary>
        /// Values are read by position i, which lines up with FieldSchemas[i] because every row
        /// comes from NewRow. nameMapping renames a field's key in the dictionary; for example,
        /// mapping Name to Title gives the keys Id and Title.
        /// </summary>
        private List<IDictionary<string, object>> EnumRowDatas(Hashtable<string, object> nameMapping = null)
        {
            List< IDictionary<string, object>> results = new List< IDictionary<string, object>>();
            foreach (DataRowEdit row in Rows)
            {
                Hashtable<string, object> fieldNameToValue = new Hashtable<string, object>();
                for (int i = 0; i < FieldSchemas.Count; i++)
                {
                    object value = row.GetAtIndex(i);
                    string name = FieldSchemas[i].Name;
                    if (nameMapping != null && nameMapping.ContainsKey(name))
                    {
                        name = (string)nameMapping[name];
                    }
                    fieldNameToValue[name] = value;
                }

                results.Add(fieldNameToValue);

            }
            return results;
        }

        public List<object> CreateListDataSource(Hashtable< string, object> nameMapping = null)
        {
            return DataSourceHelper.ToListDataSource(
                EnumRowDatas(nameMapping));
        }

        /// <summary>
        /// 往表中加数据
        /// </summary>
        public void AppendRows(List<DataRowEdit> rows)
        {
            // Rows are appended the same way as in the constructor, each through a new row in this
            // table's layout. The name map stays as it is because the schemas are not touched.
            foreach (DataRowEdit row in rows)
            {
                DataRowEdit newRow = NewRow();
                newRow.SetValues(row);
                Rows.Add(newRow);
            }
        }

        #endregion


    }  
}
