/*
 * A row of named values kept as two parallel lists, field names and values, plus a
 * case-insensitive map from name to position that every name lookup goes through. A new row starts
 * with all values null. Values change by name or by position, and writing to an unknown name
 * appends a new field. Fields are only ever appended, so positions never shift. Duplicate names
 * may sit in the lists, but name access reaches only the first of them.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Database
{
    /// <summary>
    /// 可编辑的数据行：有序的字段名和值，按名称（忽略大小写）或按位置存取
    /// </summary>
    public class DataRowEdit : IDbRow, IDbRowIndex, IDbRowRead, IDbRowReadIndex
    {
        private List<string> _fieldNames;
        private List<object> _values;
        /// <summary>
        /// Maps each distinct name, ignoring case, to its first position; AddField is its only
        /// writer, which keeps it in step with _fieldNames.
        /// </summary>
        private Dictionary<string, int> _nameIndex;

        /// <summary>
        /// 按字段名创建，值都为null
        /// </summary>
        public DataRowEdit(List<string> fieldNames)
        {
            _fieldNames = new List<string>();
            _values = new List<object>();
            _nameIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // A null list gives a row with no fields; null names inside the list become "" through
            // AddField.
            if (fieldNames != null)
            {
                foreach (string fieldName in fieldNames)
                {
                    AddField(fieldName, null);
                }
            }
        }

        #region 创建

        /// <summary>
        /// 复制一行，isEmptyValues为true时只复制字段，不复制值
        /// </summary>
        public static DataRowEdit CreateFromDataRow(DataRowEdit srcRow, bool isEmptyValues)
        {
            // Values are copied by position, which matches because the new row is built from the
            // same name list; the value objects themselves are assigned, not cloned.
            DataRowEdit row = new DataRowEdit(srcRow._fieldNames);
            if (!isEmptyValues)
            {
                for (int i = 0; i < srcRow._values.Count; i++)
                {
                    row._values[i] = srcRow._values[i];
                }
            }
            return row;
        }

        /// <summary>
        /// 按字段描述创建一个空行
        /// </summary>
        public static DataRowEdit CreateFromFieldSchemas(List<FieldSchema> fieldSchemas)
        {
            // A null schema list gives a row with no fields.
            List<string> fieldNames = new List<string>();
            if (fieldSchemas != null)
            {
                foreach (FieldSchema schema in fieldSchemas)
                {
                    fieldNames.Add(schema.Name);
                }
            }
            return new DataRowEdit(fieldNames);
        }

        #endregion

        #region 存取

        /// <summary>
        /// 按字段名存取（忽略大小写）；读取不存在的字段为null，写入不存在的字段时加在行尾
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                // Unknown and null names read as null, the same as a stored null, so the two cases
                // cannot be told apart here.
                int index = IndexOf(fieldName);
                return (index >= 0) ? _values[index] : null;
            }
            set
            {
                int index = IndexOf(fieldName);
                if (index >= 0)
                {
                    _values[index] = value;
                }
                else
                {
                    // Writing an unknown name appends it; a null name becomes a field named "".
                    AddField(fieldName, value);
                }
            }
        }

        /// <summary>
        /// 第index个字段的值
        /// </summary>
        public object GetAtIndex(int index)
        {
            // An out-of-range position throws from the list; there is no way to append by
            // position.
            return _values[index];
        }

        /// <summary>
        /// 设置第index个字段的值
        /// </summary>
        public void SetAtIndex(int index, object value)
        {
            _values[index] = value;
        }

        /// <summary>
        /// 字段值转为字符串，null和不存在的字段为""
        /// </summary>
        public string GetValueAsString(string fieldName)
        {
            return ConvertHelper.ToSafeString(this[fieldName]);
        }

        /// <summary>
        /// 列出字段名（复制）
        /// </summary>
        public List<string> EnumFieldNames()
        {
            return new List<string>(_fieldNames);
        }

        /// <summary>
        /// 从另一行复制同名字段的值，本行没有的字段忽略；srcRow为null时不变
        /// </summary>
        public void SetValues(DataRowEdit srcRow)
        {
            if (srcRow == null)
            {
                return;
            }
            for (int i = 0; i < _fieldNames.Count; i++)
            {
                // Matching goes by name, ignoring case, so the two rows' field orders may differ.
                // For a row (A, B) and a source (b, C), only B takes a value, from b.
                int srcIndex = srcRow.IndexOf(_fieldNames[i]);
                if (srcIndex >= 0)
                {
                    _values[i] = srcRow._values[srcIndex];
                }
            }
        }

        /// <summary>
        /// 列出字段名和值
        /// </summary>
        public void EnumContents(out List<string> fieldNames, out List<object> values)
        {
            fieldNames = new List<string>(_fieldNames);
            values = new List<object>(_values);
        }

        /// <summary>
        /// 列出字段名和值（值转为字符串，null为""）
        /// </summary>
        public void EnumContentsString(out List<string> fieldNames, out List<string> values)
        {
            fieldNames = new List<string>(_fieldNames);
            values = new List<string>();
            foreach (object value in _values)
            {
                values.Add(ConvertHelper.ToSafeString(value));
            }
        }

        #endregion

        #region private

        private int IndexOf(string fieldName)
        {
            int index;
            if (fieldName != null && _nameIndex.TryGetValue(fieldName, out index))
            {
                return index;
            }
            return -1;
        }

        private void AddField(string fieldName, object value)
        {
            if (fieldName == null)
            {
                fieldName = "";
            }
            // 同名字段只保留第一个的索引
            if (!_nameIndex.ContainsKey(fieldName))
            {
                // Adding "Name" and then "NAME" gives two fields at 0 and 1, but both names
                // resolve to position 0.
                _nameIndex[fieldName] = _fieldNames.Count;
            }
            _fieldNames.Add(fieldName);
            _values.Add(value);
        }

        #endregion
    }
}
