/*
 * Builds SQL text by concatenation. Small wrappers pad names with spaces, wrap conditions in
 * parentheses and quote string values, and the Where builders combine these into conditions that
 * the Select, Delete and update builders place after "where". Every condition comes back fully
 * parenthesized, so results can be nested through WhereCombineAnd, WhereCombineOr or
 * JoinConditions without changing precedence. String values go through EscapeQuote, which doubles
 * single quotes as SQL string literals require; numbers and names are inserted as given.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Ralrarix.Kernel;

namespace Ralrarix.Database
{
    /// <summary>
    /// SqlStringHelper创建查询字符串的工具集合。
    /// </summary>
    public class SqlStringHelper
    {
        #region basic sql

        public static string BracketConditon(string condition)
        {
            // The spaces on both sides keep concatenated pieces from running together. For
            // example, "a=1" becomes " (a=1) ".
            return " (" + condition + ") ";
        }

        public static string BracketName(string name)
        {
            // Adds spaces only; the name itself is inserted unchanged.
            return " " + name + " ";
        }

        public static string BracketStringValue(string fieldValue)
        {
            // For example, O'Neil becomes " 'O''Neil' ". A null value comes back from EscapeQuote
            // as null, which string concatenation turns into empty text, giving ''.
            return " '" + EscapeQuote(fieldValue) + "' ";
        }

        private static string EscapeQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        //空间字段转为WKT文本的表达式(SQL Server geography的STAsText)
        public static string ToStringFunction(string fieldName)
        {
            // For example, Shape becomes " Shape.STAsText() ".
            return BracketName(fieldName + ".STAsText()");
        }

        /// <summary>
        /// The always-true and always-false conditions serve as neutral placeholders. Select uses
        /// WhereTrue for an empty where, and WhereFieldIn returns WhereFalse for an empty list so
        /// the query matches no rows.
        /// </summary>
        public static string WhereTrue
        {
            get { return BracketConditon(" 1>0 "); }
        }

        //恒否定值
        public static string WhereFalse
        {
            get { return BracketConditon(" 1<0 "); }
        }


        /// <summary>
        /// 返回条件中的 Where FieldName = 'FieldValue'
        /// </summary>
        public static string WhereFieldEqual(string fieldName, string fieldValue, bool isStringFieldType=true)
        {
            string where;
            // When isStringFieldType is false, the value goes in unquoted and unescaped, so it
            // must already be valid SQL, such as a number.
            if (isStringFieldType)
            {
                where=BracketName(fieldName) + " = " + BracketStringValue(fieldValue);
            }
            else
            {
                where=BracketName(fieldName) + " = " +  fieldValue ;
            }
            return BracketConditon(where);
        }

        public static string WhereFieldEqualInt(string fieldName, int fieldValue)
        {
            // For example, ("Id", 7) gives " ( Id  = 7) ".
            return BracketConditon(BracketName(fieldName) + " = " + fieldValue.ToString());
        }

        public static string WhereFieldEqualDouble(string fieldName, double fieldValue)
        {
            return BracketConditon(BracketName(fieldName) + " = " + fieldValue.ToString());
        }

        /// <summary>
        /// 字段名值为字符串
        /// compareOpr 可取的比较运算符，诸如"&gt;","=","&lt;"
        /// </summary>
        public static string WhereFieldCompare(string fieldName, string compareOpr, string fieldValue)
        {
            // compareOpr is inserted as given between the padded name and the quoted, escaped
            // value.
            return BracketConditon(BracketName(fieldName) + " " + compareOpr + " " + BracketStringValue(fieldValue));
        }

        public static string WhereFieldCompareInt(string fieldName, string compareOpr, int fieldValue)
        {
            return BracketConditon(BracketName(fieldName) + " " + compareOpr + " " + fieldValue.ToString());
        }

        public static string WhereFieldCompareDouble(string fieldName, string compareOpr, double fieldValue)
        {
            return BracketConditon(BracketName(fieldName) + " " + compareOpr + " " + fieldValue.ToString());
        }

        /// <summary>
        /// 字段名值为字符串
        /// </summary>
        public static string WhereFieldLike(string fieldName, string fieldValue)
        {
            // The value is escaped and wrapped with % on both sides, so it matches anywhere in the
            // field. BeginLike and EndLike below put % only after or only before it.
            return BracketConditon(BracketName(fieldName) + " like '%" + EscapeQuote(fieldValue) + "%'");
        }

        public static string WhereFieldBeginLike(string fieldName, string fieldValue)
        {
            return BracketConditon(BracketName(fieldName) + " like '" + EscapeQuote(fieldValue) + "%'");
        }

        public static string WhereFieldEndLike(string fieldName, string fieldValue)
        {
            return BracketConditon(BracketName(fieldName) + " like '%" + EscapeQuote(fieldValue) + "'");
        }

        /// <summary>
        /// 把condition1和condition2加括号组合起来
        /// </summary>

        public static string WhereCombineAnd(string condition1, string condition2)
        {
            // Both arguments are trimmed, so neither may be null. An empty side returns the other
            // one unchanged, and two empty sides give an empty string.
            condition1 = condition1.Trim();
            condition2 = condition2.Trim();
            if (string.IsNullOrEmpty(condition1))
            {
                return condition2;
                                  }
            if (string.IsNullOrEmpty(condition2))
            {
                return condition1;
            }
            // For example, "( a=1 )" and "( b=2 )" give " (( a=1 ) and ( b=2 )) ".
            return BracketConditon(condition1 + " and " + condition2);
        }

        public static string WhereCombineOr(string condition1, string condition2)
        {
            condition1 = condition1.Trim();
            condition2 = condition2.Trim();
            if (string.IsNullOrEmpty(condition1))
            {
                return condition2;
            }
            if (string.IsNullOrEmpty(condition2))
            {
                return condition1;
            }
            return BracketConditon(condition1 + " or " + condition2);
        }

        /// <summary>
        /// sql 的in 
        /// </summary>
        public static string WhereFieldIn<T>(string fieldName, List<T> values)
        {
            // A null or empty list, or an empty field name, gives WhereFalse, because "in ()" has
            // no values and an empty set should match nothing.
            if (values == null || values.Count <= 0 || string.IsNullOrEmpty(fieldName))
            { return WhereFalse; }
            StringBuilder conds = new StringBuilder();
            conds.Append(fieldName + " in(");
            // Only the first element's type decides quoting. For example, ["a","b"] gives "name
            // in( 'a' , 'b' )", while [1,2] gives "id in(1,2)".
            bool isString = (values[0] is string);
            for (int i = 0; i < values.Count; i++)
            {
                string strValue = values[i].ToString();
                if (isString)
                { strValue = BracketStringValue(strValue); }
                conds.Append(strValue);
                if (i < values.Count - 1)
                { conds.Append(","); }
            }

            conds.Append(")");
            return BracketConditon(conds.ToString());
        }

        public static string FieldListAll
        {
            get { return " * ";}
        }

        public static string FieldList(List<string> fieldNames)
        {
            // An empty or null list selects every column. Otherwise names are padded and joined
            // with commas; for example, [id, name] gives "  id , name ".
            if (fieldNames == null || fieldNames.Count <= 0)
            {
                return " * ";
            }
            string conds = " ";
            for (int i = 0; i < fieldNames.Count; i++)
            {
                string fieldName = BracketName(fieldNames[i].ToString());
                conds = conds + fieldName;
                if (i < fieldNames.Count - 1)
                { conds = conds + ","; }
            }

            return conds;
        }

        // select *, select id,name
        public static string Select(string tableName, string fieldList, string where)
        {
            // fieldList goes in as given, so pass FieldListAll or the output of FieldList. An
            // empty where becomes WhereTrue.
            if (string.IsNullOrEmpty(where)) { where = WhereTrue; }
            return " select " + fieldList + " from " + BracketName(tableName) + " where " + where;
        }

        // select *, select id,name
        public static string SelectTop(string tableName, string fieldList, string where, int count)
        {
            if (string.IsNullOrEmpty(where)) { where = WhereTrue; }
            // Uses the "top n" form to limit the number of rows returned to count.
            return " select top " + count.ToString()+" "+ fieldList + " from " + BracketName(tableName) + " where " + where;
        }

        // select distinct id
        public static string SelectDistinct(string tableName, string fieldName, string where)
        {
            // Unlike Select, these builders do not default an empty where, so callers must pass a
            // condition such as WhereTrue.
            return " select distinct " + fieldName + " from " + BracketName(tableName) + " where " + where;
        }

        // select count(*)
        public static string SelectCount(string tableName, string where)
        {
            return " select count(*)  from " + BracketName(tableName) + " where " + where;
        }

        // select count(distinct id)
        public static string SelectCountCondition(string tableName, string fieldName, string where)
        {
            // count(fieldName) counts the rows where that field is not null.
            return " select count(" + fieldName + ")  from " + BracketName(tableName) + " where " + where;
        }

        // select max(id)
        public static string SelectMax(string tableName, string fieldName, string where)
        {
            return " select max(" + fieldName + ")  from " + BracketName(tableName) + " where " + where;
        }

        public static string SelectMin(string tableName, string fieldName, string where)
        {
            return " select min(" + fieldName + ")  from " + BracketName(tableName) + " where " + where;
        }

        //order by
        public static string OrderBy(string sqlSelect, string fieldName, bool ascending)
        {
            string order;
            if (ascending)
            {
                order = " asc ";
            }
            else
            {
                order = " desc ";
            }
            // Appends to a finished select. For example, OrderBy(sql, "Id", false) ends with "
            // order by  Id  desc ".
            return sqlSelect + " order by " + BracketName(fieldName)+order;
        }

        public static string Delete(string tableName, string where)
        {
            return " delete  from " + BracketName(tableName) + " where " + where;
        }

        public static string GetDeleteCommand(string tableName, string keyFieldName, string keyFieldValue)
        {
            // Names and keyFieldValue go in without padding or quoting, so a string key must
            // arrive already quoted.
            return " delete from " + tableName + " where " + keyFieldName + " = " + keyFieldValue;
        }

        public static string GetUpdateCommandOfStringType(string tableName, string keyFieldName, string keyFieldValue, string dataFieldName, string dataFieldNewValue)
        {
            // Only the new value is quoted and escaped; the key value is inserted as given.
            return " update " + tableName + " set " + dataFieldName + " = '" + EscapeQuote(dataFieldNewValue) + "'  where " + keyFieldName + " = " + keyFieldValue;
        }

        /// <summary>
        /// 条件连接为一个SQL语句。 示例:JoinConditions(["x > 0","y >1 ","abs(h) <x "],"or");
        /// </summary>
        public static string JoinConditions(List<string> subConditions, string opr)
        {
            string condition = "";
            //对每个条件是否为空过滤
            List<string> subConditions2 = new List<string>();
            // Blank conditions are dropped first, so no empty "()" or dangling operator appears.
            // For example, ["x > 0", " ", "y>1"] with "or" gives "(x > 0) or (y>1)", and an
            // all-blank list gives an empty string. The result has no outer parentheses.
            foreach (string subCondition in subConditions)
            {
                string c = subCondition.Trim();
                if (c != "")
                {
                    subConditions2.Add(c);
                }
            }
            int n = subConditions2.Count;
            for (int i = 0; i < n; i++)
            {
                string subCondition = subConditions2[i].ToString();
                if (!string.IsNullOrEmpty(subCondition))
                {
                    condition = condition + "(" + subCondition + ")";
                    // The operator goes only between items, never after the last one.
                    if (i < n - 1)
                    {
                        condition = condition + " " + opr + " ";
                    }
                }
            }
            return condition;
        }

        /// <summary>
        /// 条件连接为一个SQL语句。 示例:JoinConditions(["x > 0","y >1 ","abs(h) <x "],"or");
        /// </summary>
        public static string JoinAndConditions(List<string> subConditions)
        {
            return JoinConditions(subConditions, "and");
        }

        public static string JoinOrConditions(List<string> subConditions)
        {
            return JoinConditions(subConditions, "or");
        }

        public static string GetUpdateCommandOfStringType(string tableName, string keyFieldName, string keyFieldValue, Hashtable<string, object> fieldNameToValue)
        {
            string sqlValues = " set ";
            bool isFirst = true;
            // Each value becomes text through Convert.ToString, which gives an empty string for
            // null, and is then quoted and escaped. For example, {Name: O'Neil} gives " set Name =
            // 'O''Neil' ".
            foreach (string fieldName in fieldNameToValue.Keys)
            {
                string fieldValue = Convert.ToString(fieldNameToValue[fieldName]);
                if (!isFirst)
                { sqlValues = sqlValues + ", "; }
                sqlValues = sqlValues + fieldName + " = '" + EscapeQuote(fieldValue) + "' ";
                isFirst = false;
            }
            return " update " + tableName + sqlValues + " where " + keyFieldName + " = " + keyFieldValue;
        }

        #endregion
    }
}
