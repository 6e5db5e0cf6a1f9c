/*
 * Table operations built around integer key columns. SelectIntKeys and SelectStringKeys return the
 * keys whose compare field matches val under one of the two comparison enums. Those key lists are
 * then passed back with a key field name to fetch, copy, modify or remove rows. It also inherits
 * the table-factory calls and adds a max lookup, whole-table reads and table cloning.
 */
using System.Collections.Generic;

namespace Ralrarix.Database
{
    /// <summary>
    /// Operator applied between compareFieldName and val in SelectIntKeys.
    /// </summary>
    public enum ValueFieldCompareType
    {
        Equal,
        Greater,
        GreaterAndEqual,
        Less,
        LessAndEqual
    }

    /// <summary>
    /// Match mode applied between compareFieldName and val in SelectStringKeys.
    /// </summary>
    public enum StringFieldCompareType
    {
        Equal,
        Like,
        BeginLike,
        EndLike
    }

    /// <summary>
    /// 特定表的服务(供开发人员参考调用)
    /// </summary>
    public interface IIntKeyTableService:ITableFactory
    {
        int SelectMaxInt(string tableName, string fieldName);

        //从val开始，Int类型查询
        List<int> SelectIntKeys(string tableName, string resultKeyFieldName, string compareFieldName, ValueFieldCompareType compareOper, int val);

        //从val开始，不区分大小写的查询
        List<int> SelectStringKeys(string tableName, string resultKeyFieldName, string compareFieldName, StringFieldCompareType compareOper, string val);

        //取得所有满足Key的行
        List<DataRowEdit> SelectRows(string tableName, string keyFieldName, List<int> keys);

        List<DataRowEdit> SelectAllRows(string tableName);

        bool CloneTable(string srcTableName, string destTableName);

        bool InsertInto(string srcTableName, string destTableName, List<string> fields,string srcKeyFieldName, List<int> keys);

        //增加一条记录
        bool AddRow(string tableName, DataRowEdit dataRow);

        //批量增加多条记录
        bool AddRows(string tableName, List<DataRowEdit> dataRows);

        //修改满足对应Key的所有行
        bool ModifyRows(string tableName, string keyFieldName, List<int> keys, DataRowEdit dataRow);

        //删除满足Key的所有行
        bool RemoveRows(string tableName, string keyFieldName, List<int> keys);
    }
}
