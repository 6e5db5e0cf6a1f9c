/*
 * Keeps an in-memory table whose rows sit in a hash map keyed by the positive integer read from
 * the KeyField column. Rows come in through Create/Init, InitFromTable, AddRow or InsertRows, and
 * AddRow assigns the next free key when a row brings no positive one. Most reads return cloned
 * rows, so callers cannot change stored data, but EnumRowsNoClone and ToMemoryDataTable hand out
 * the stored row objects themselves. Query, RemoveRow(string) and ModifyRowBySql turn a WHERE
 * clause into a key list through GetNosFromWhere, which understands only a single comparison or an
 * IN list. NewRow caches a blank row built from FieldSchemas the first time it runs and never
 * rebuilds it, so the schema must be set before any row is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Database.Memory
{
    //是一个网页上发布的XML或者JSON格式的数据表结构
    //用来描述任何一个基于ID主键的动态表信息
    //纯内存表，表结构是静态的，数据是动态的，表内容可以很大，但数据条目要尽量减少
    public class IntKeyMemoryTable : NameObject
    {
        public string KeyField;
        public List<string> SubTables = new List<string>();
        public MemoryTableLogType LogType;
        protected MemoryTableType _type;
        /// <summary>
        /// Maps each key to its stored row, and the table owns these row objects. The code treats a
        /// null lookup result as a missing key.
        /// </summary>
        private IHashtable<int, DataRowEdit> _hashRows = new Hashtable<int, DataRowEdit>();
        //剩下来的就是固定的FieldSchema列表和DataRow列表，作为初始化值
        private List<FieldSchema> _fieldSchemas = null;
        /// <summary>
        /// The key AddRow hands out next. Init and AddRow keep it above every key they add; for
        /// example, keys 3 and 7 leave it at 8.
        /// </summary>
        private int _nextNo = 1;
        /// <summary>
        /// Blank row cached by NewRow from FieldSchemas on first use; later schema changes do not
        /// refresh it.
        /// </summary>
        private DataRowEdit _emptyRow = null;

        //构造函数必须一个基本没有处理的对象，其他一切具体的信息由Init来完成
        private class DataRowHeader : ImmutableNoObject
        {
            public readonly DataRowEdit DataRow;
            /// <summary>
            /// The key goes into No so that ToMemoryDataTable can sort headers with
            /// INoObjectComparer and then read the rows back out in key order.
            /// </summary>
            public DataRowHeader(int key, DataRowEdit dataRow)
            {
                No = key;
                DataRow = dataRow;
            }
        }

        /// <summary>
        /// The new table holds its own row objects, which InitFromTable builds, so later edits to
        /// either table do not reach the other.
        /// </summary>
        public static IntKeyMemoryTable CreateFromTable(IntKeyMemoryTable memTable)
        {
            IntKeyMemoryTable table = new IntKeyMemoryTable();
            table.InitFromTable(memTable);
            return table;
        }

        //必须是一个标准的IntKey表，KeyField指出了主键的字段名
        public static IntKeyMemoryTable Create(string name, string keyField, List<FieldSchema> schemas = null, List<DataRowEdit> dataRows = null)
        {
            // A table built this way has no schema unless schemas is given; NewRow and AddRow need
            // the schema.
            IntKeyMemoryTable table = new IntKeyMemoryTable();
            table.Init(name, keyField, schemas, dataRows);
            return table;
        }

        /// <summary>
        /// The schema is set first because NewRow, used below, builds its blank row from
        /// FieldSchemas. memTable.EnumRows already returns clones.
        /// </summary>
        protected void InitFromTable(IntKeyMemoryTable memTable)
        {
            Name = memTable.Name;
            KeyField = memTable.KeyField;
            LogType = memTable.LogType;
            InitSchema(memTable.FieldSchemas);
            foreach (DataRowEdit row in memTable.EnumRows())
            {
                int no = GetDataRowKey(row);
                // Rows whose key is missing, unparsable or not positive are skipped rather than
                // stored under 0.
                if (no > 0)
                {
                    DataRowEdit rowDest = NewRow();
                    // Copies values into a row laid out by this table's schema, not the source
                    // row's object.
                    rowDest.SetValues(row);
                    _hashRows[no] = rowDest;
                }
            }
            // The source counter is taken as is rather than recomputed, so keys freed by removals
            // in the source are not reused here either.
            _nextNo = memTable._nextNo;    //copy下一个编号
        }

        /// <summary>
        /// Unlike InitFromTable, rows are stored without a key check. A row whose key does not
        /// parse lands under 0, and of several rows with the same key the last one wins.
        /// </summary>
        protected void Init(string name, string keyField, List<FieldSchema> schemas = null, List<DataRowEdit> dataRows = null)
        {
            Name = name;
            KeyField = keyField;
            if (schemas != null)
            {
                InitSchema(schemas);
            }
            if (dataRows != null)
            {
                foreach (DataRowEdit row in dataRows)
                {
                    int no = GetDataRowKey(row);
                    _hashRows[no] = DataRowEdit.CreateFromDataRow(row, false);
                    // Raises the counter past the largest key seen. With _nextNo 1 and keys 4 then
                    // 2, it becomes 5 and stays 5.
                    if (no >= _nextNo)
                    {
                        _nextNo = no + 1;
                    }
                }
            }
        }

        protected void InitSchema(List<FieldSchema> schemas)
        {
            _fieldSchemas = FieldSchema.SchemasFromClone(schemas);
        }

        public MemoryTableType Type
        {
            get
            {
                return _type;
            }
        }

        public List<FieldSchema> FieldSchemas
        {
            get
            {
                return _fieldSchemas;
            }
        }

        /// <summary>
        /// Returns null for a null row, so GetRow yields null for an absent key.
        /// </summary>
        private DataRowEdit CloneRow(DataRowEdit srcRow)
        {
            if (srcRow == null)
            {
                return null;
            }
            return DataRowEdit.CreateFromDataRow(srcRow, false);
        }

        /// <summary>
        /// Each row is copied with CreateFromDataRow, so edits to the returned list's rows do not
        /// touch stored data.
        /// </summary>
        private List<DataRowEdit> CloneRows(List<DataRowEdit> srcRows)
        {
            if (srcRows == null)
            {
                return null;
            }
            List<DataRowEdit> dstRows = new List<DataRowEdit>();
            foreach (DataRowEdit row in srcRows)
            {
                dstRows.Add(DataRowEdit.CreateFromDataRow(row, false));
            }
            return dstRows;
        }

        public DataRowEdit GetRow(int no)
        {
            return CloneRow(_hashRows[no]);
        }

        /// <summary>
        /// The result follows the order of nos and skips absent keys. A key listed twice gives two
        /// separate copies of that row.
        /// </summary>
        public List<DataRowEdit> GetRows(List<int> nos)
        {
            List<DataRowEdit> rows = new List<DataRowEdit>();
            foreach (int no in nos)
            {
                DataRowEdit row = _hashRows[no];
                if (row != null)
                {
                    rows.Add(row);
                }
            }
            return CloneRows(rows);
        }

        //获取指定字段值相等的行
        public List<DataRowEdit> GetRowsByValue(string fieldName, string fieldValue)
        {
            // Scans every row, comparing the field's ToSafeString text with fieldValue by exact,
            // case-sensitive string equality, so a stored integer 5 matches "5".
            List<DataRowEdit> rows = new List<DataRowEdit>();
            foreach (DataRowEdit row in _hashRows.EnumValues())
            {
                if (row[fieldName].ToSafeString() == fieldValue)
                {
                    rows.Add(row);
                }
            }
            return CloneRows(rows);
        }

        //获取指定字段值相等的行
        public List<DataRowEdit> GetRowsByValues(string fieldName, StringHashSet fieldValues)
        {
            List<DataRowEdit> rows = new List<DataRowEdit>();
            foreach (DataRowEdit row in _hashRows.EnumValues())
            {
                // Each field value is turned into text before the set lookup, so matching is on
                // string form, as in GetRowsByValue.
                string no = row[fieldName].ToSafeString();
                if (fieldValues.Contains(no))
                {
                    rows.Add(row);
                }
            }
            return CloneRows(rows); //克隆是为了防止被一些操作破坏，主要包含有修改，删除
        }

        //得到全部的数据行
        public List<DataRowEdit> EnumRows()
        {
            // The row order is whatever EnumValues yields; Query sorts only on its key-list path.
            return CloneRows(_hashRows.EnumValues());
        }

        //没有克隆的枚举行，只能读取数据，不能增删改，否则可能导致数据失效
        public List<DataRowEdit> EnumRowsNoClone()
        {
            return _hashRows.EnumValues();
        }

        /// <summary>
        /// Returns true whether or not the key existed.
        /// </summary>
        public bool RemoveRow(int no)
        {
            _hashRows.Remove(no);
            return true;
        }
        public bool RemoveRows(List<int> nos)
        {
            foreach (int no in nos)
            {
                _hashRows.Remove(no);
            }
            return true;
        }

        //设备一个行对象，主要是方便快捷，不用调用GetRow取了，这里创建一个空的对象
        public DataRowEdit NewRow()
        {
            // The blank row is built once; NewRow then hands out a fresh copy of it on every call.
            if (_emptyRow == null)
            {
                _emptyRow = DataRowEdit.CreateFromFieldSchemas(FieldSchemas);
            }
            return DataRowEdit.CreateFromDataRow(_emptyRow, false); //clone的目的是避免添加到数据库的行依然保持引用，会受到外部影响
        }

        //直接向表里面添加一行，需要提供一个完整的数据行
        public int AddRow(DataRowEdit dataRow)
        {
            // A zero return means no row was added, since keys handed out start at 1.
            if (dataRow == null)
            {
                return 0;
            }
            DataRowEdit row = NewRow();   //初始化一个行，通常一个表里的行都是具有相同结构的
            row.SetValues(dataRow);       //逐字段赋值，注意，如果提供的未知的字段会导致忽略

            //直接获取自增ID, 自动递增，自增编号是自动编号的，不需要放在memtable里
            int no = row.GetValueAsString(KeyField).ToInt();
            // A positive key is used as given and replaces any stored row with that key. With
            // _nextNo 5, key 9 moves the counter to 10, while key 3 leaves it at 5.
            if (no > 0)    //如果字段出现在脚本中，则使用手工赋值
            {
                _nextNo = Math.Max(_nextNo, no + 1);
            }
            else    //否则使用自增变量
            {
                // The assigned key is written into the row itself so that GetDataRowKey and WHERE
                // lookups find it later.
                row[KeyField] = _nextNo;
                no = _nextNo;
                _nextNo++;
            }
            //最终必须设置自增的编号
            _hashRows[no] = row;
            return no;
        }

        //通过简单的SQL Where语句删除记录
        public bool RemoveRow(string sqlWhere)
        {
            // A clause that is not understood or matches nothing gives an empty list; nothing is
            // removed, and the method still returns true.
            List<int> keys = GetNosFromWhere(sqlWhere);
            return RemoveRows(keys);
        }
        //通过简单的SQL WHere语句修改记录
        public bool ModifyRowBySql(string sqlWhere, DataRowEdit dataRow)
        {
            if (dataRow == null)
            {
                return false;
            }
            List<int> nos = GetNosFromWhere(sqlWhere);
            return ModifyRows(nos, dataRow);
        }
        //按着No修改一个行
        public bool ModifyRow(int no, DataRowEdit dataRow)
        {
            // Copies dataRow into the stored row in place. A missing key returns false and adds
            // nothing.
            DataRowEdit rowDest = _hashRows[no];
            if (rowDest != null)
            {
                rowDest.SetValues(dataRow);
                return true;
            }
            return false;
        }
        //按着No修改一批行
        public bool ModifyRows(List<int> nos, DataRowEdit dataRow)
        {
            if (dataRow == null)
            {
                return false;
            }
            // Absent keys are skipped quietly, and the method returns true even if no row changed.
            foreach (int no in nos)
            {
                DataRowEdit row = _hashRows[no];
                if (row != null)
                {
                    row.SetValues(dataRow);
                }
            }
            return true;
        }
        /// <summary>
        /// Only the listed fields are copied into a fresh row. If the key field is not listed or
        /// not positive, AddRow assigns a new key. Null source rows are skipped.
        /// </summary>
        public bool InsertRows(List<string> fields, List<DataRowEdit> srcRows)
        {
            foreach (DataRowEdit row in srcRows)
            {
                if (row != null)
                {
                    DataRowEdit insertRow = NewRow();
                    foreach (string field in fields)
                    {
                        insertRow[field] = row[field];
                    }
                    AddRow(insertRow);
                }
            }
            return true;
        }

        //对当前的表进行查询，第一步只解析sqlSelect中的Where语句，忽略从表，select结果过滤等
        //Select * from tbCustomer Where CustomerNo = 'dfdfsfds' And Material = 'dfsdfsd'
        public MemoryDataTable Query(string sqlSelect)
        {
            List<string> resultFields;
            string resultTables;
            string resultSql;
            //首先分解出sql语句，包含selectFields列表，fromTables列表，whereString
            if (!MemoryServiceHelper.ExtractWhereFromSelectSql(sqlSelect, out resultFields, out resultTables, out resultSql))
            {
                // Returns null when the statement cannot be split into fields, tables and WHERE
                // text.
                return null;
            }
            //首先将Where语句转换成NO的列表，将sql剩余的部分添加到过滤中去
            List<int> nos = GetNosFromWhere(resultSql);
            List<DataRowEdit> rows;
            // A WHERE clause that cannot be parsed, such as SqlStringHelper.WhereTrue, returns every
            // row; one that is parsed but matches nothing yields no keys and so no rows.
            if (!MemoryServiceHelper.ExtractWhereCompare(resultSql, out _, out _) && !MemoryServiceHelper.ExtractWhereIn(resultSql, out _, out _))
            {
                rows = EnumRows();      //第一步是获得初始的行
            }
            else
            {
                // Sorting gives ascending key order, because GetRows keeps the order of the list
                // it receives.
                nos.Sort();
                rows = GetRows(nos);
            }

            //对数据集Columns进行筛选，只保留一个子集，最后生成一张临时表
            if (resultFields.Count <= 0)
            {
                // An empty field list returns every column with the full schema.
                return new MemoryDataTable(FieldSchemas, rows);       //生成返回表，如果没有子表，则直接用原来的Schema清单
            }
            // Kept columns follow the table's schema order, not the order of the select list, and
            // names missing from the schema are dropped.
            List<FieldSchema> subSchemas = new List<FieldSchema>();
            List<DataRowEdit> subRows;
            StringHashSet hashFields = new StringHashSet(resultFields);
            foreach (FieldSchema schema in FieldSchemas)
            {
                if (hashFields.Contains(schema.Name))
                {
                    subSchemas.Add(schema);
                }
            }
            //添加返回的行
            subRows = new List<DataRowEdit>();
            foreach (DataRowEdit row in rows)
            {
                // Each result row is built for the reduced schema and filled by SetValues from the
                // matching source fields.
                DataRowEdit subRow = DataRowEdit.CreateFromFieldSchemas(subSchemas);
                subRow.SetValues(row);
                subRows.Add(subRow);
            }
            return new MemoryDataTable(subSchemas, subRows);
        }

        /// <summary>
        /// Rows whose key is not positive are left out, and the rest come out in ascending key
        /// order. These are the stored row objects, not clones.
        /// </summary>
        public MemoryDataTable ToMemoryDataTable()
        {
            List<DataRowEdit> rows = _hashRows.EnumValues();
            List<DataRowHeader> headers = new List<DataRowHeader>();
            foreach (DataRowEdit row in rows)
            {
                int no = GetDataRowKey(row);
                if (no > 0)
                {
                    headers.Add(new DataRowHeader(no, row));
                }
            }
            headers.Sort(new INoObjectComparer());
            List<DataRowEdit> sortRows = new List<DataRowEdit>();
            foreach (DataRowHeader dataRow in headers)
            {
                sortRows.Add(dataRow.DataRow);
            }
            return new MemoryDataTable(FieldSchemas, sortRows);
        }

        /// <summary>
        /// Only the first pattern that parses is used: a single comparison, then an IN list. Any
        /// other clause yields no keys.
        /// </summary>
        private List<int> GetNosFromWhere(string sqlWhere)
        {
            List<int> keys = new List<int>();
            string fieldName, fieldValue;
            if (MemoryServiceHelper.ExtractWhereCompare(sqlWhere, out fieldName, out fieldValue))
            {
                // An empty field name or value gives no keys, not all rows.
                if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(fieldValue))
                {
                    return keys;
                }
                // The field name is matched without regard to case. For key field "ID" and clause
                // id = '12', the result is [12] without checking that row 12 exists; GetRows drops
                // it later if absent.
                if (KeyField.ToLower() == fieldName.ToLower())
                {
                    int no;
                    if (int.TryParse(fieldValue, out no))
                    {
                        keys.Add(no);
                    }
                }
                else
                {
                    //SELECT * FROM tbCustomer WHERE CustomerNo = '2011072602'
                    List<DataRowEdit> rows = GetRowsByValue(fieldName, fieldValue);
                    foreach (DataRowEdit row in rows)
                    {
                        int no = GetDataRowKey(row);
                        if (no > 0)
                        {
                            keys.Add(no);
                        }
                    }
                }
            }
            else if (MemoryServiceHelper.ExtractWhereIn(sqlWhere, out fieldName, out StringHashSet fieldValues))
            {
                // The IN values are matched against each row's field text, so the keys come out in
                // map enumeration order.
                List<DataRowEdit> rows = GetRowsByValues(fieldName, fieldValues);
                foreach (DataRowEdit row in rows)
                {
                    int no = GetDataRowKey(row);
                    if (no > 0)
                    {
                        keys.Add(no);
                    }
                }
            }
            return keys;
        }

        /// <summary>
        /// Returns 0 both for a null row and for a key that is missing or not an integer, so
        /// callers read 0 as no key.
        /// </summary>
        protected int GetDataRowKey(DataRowEdit dataRow)
        {
            if (dataRow == null)
            {
                return 0;
            }
            int no;
            if (int.TryParse(dataRow[KeyField].ToSafeString(), out no))
            {
                return no;
            }
            return 0;
        }


        //返回某个字段的int最大值
        public int SelectMaxInt(string fieldName)
        {
            // The start value is also what comes back when no row holds an integer in fieldName,
            // including on an empty table.
            int intMax = int.MinValue + 1;
            foreach (DataRowEdit row in _hashRows.EnumValues())
            {
                int fieldValue;
                if (int.TryParse(row[fieldName].ToSafeString(), out fieldValue))
                {
                    if (fieldValue > intMax)
                    {
                        intMax = fieldValue;
                    }
                }
            }
            return intMax;
        }

        //返回某个字段的int主键数组
        public List<int> SelectIntKeys(string compareFieldName, ValueFieldCompareType compareOper, int val)
        {
            List<int> resultKeys = new List<int>();
            // Values that do not parse as integers never match under any operator.
            foreach (int no in _hashRows.EnumKeys())
            {
                DataRowEdit row = _hashRows[no];
                if (CompareValue(row.GetValueAsString(compareFieldName), compareOper, val))
                {
                    resultKeys.Add(no);
                }
            }
            return resultKeys;
        }

        private bool CompareValue(string srcStringVal, ValueFieldCompareType compareOper, int val)
        {
            // A non-integer field value fails every comparison.
            if (!int.TryParse(srcStringVal, out int intValue))
            {
                return false;
            }
            switch (compareOper)
            {
                case ValueFieldCompareType.Equal:
                    return intValue == val;
                case ValueFieldCompareType.Greater:
                    return intValue > val;
                case ValueFieldCompareType.GreaterAndEqual:
                    return intValue >= val;
                case ValueFieldCompareType.Less:
                    return intValue < val;
                case ValueFieldCompareType.LessAndEqual:
                    return intValue <= val;
                default:
                    return false;
            }
        }

        //返回某个字段的String主键数组
        public List<int> SelectStringKeys(string compareFieldName, StringFieldCompareType compareOper, string val)
        {
            // The keys follow map enumeration order and are not sorted.
            List<int> resultKeys = new List<int>();
            foreach (int no in _hashRows.EnumKeys())
            {
                DataRowEdit row = _hashRows[no];
                if (CompareString(row.GetValueAsString(compareFieldName), compareOper, val))
                {
                    resultKeys.Add(no);
                }
            }
            return resultKeys;
        }

        //是否等于返回True
        private bool CompareString(string srcStringVal, StringFieldCompareType compareOper, string val)
        {
            // An empty or null value on either side never matches, so even Like with an empty
            // pattern matches nothing.
            if (string.IsNullOrEmpty(srcStringVal) || String.IsNullOrEmpty(val))
            {
                return false;
            }
            // The search is case-sensitive, and every operator needs at least one occurrence of
            // val.
            int index = srcStringVal.IndexOf(val);
            if (index < 0)
            {
                return false;
            }
            // This is the position at which val would start if it ended the string. For "abcabc"
            // and "bc" it is 4.
            int leftCount = srcStringVal.Length - val.Length;  //右边还剩余的字符
            switch (compareOper)
            {
                case StringFieldCompareType.Equal:
                    return index == 0 && leftCount == 0;
                case StringFieldCompareType.BeginLike:
                    return index == 0;
                case StringFieldCompareType.EndLike:
                    // Uses the last occurrence, so "abcabc" with "bc" gives 4, equal to leftCount,
                    // and EndLike matches even though the first hit is at 1.
                    return srcStringVal.LastIndexOf(val) == leftCount;
                case StringFieldCompareType.Like:
                    return index >= 0;
                default:
                    return false;
            }
        }

    }
}
