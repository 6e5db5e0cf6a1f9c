/*
 * Pulls pieces out of simple SQL text by plain string splitting rather than a parser. It extracts
 * the table, field list and where part of a select, and the field and values of an "=" or "in"
 * condition. ClearUselessChars strips brackets, parentheses and quotes first, so values come back
 * without their quoting.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Database;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Database.Memory
{
    internal class MemoryServiceHelper
    {
        /// <summary>
        /// Takes the text after the last '=', removes ')' and surrounding spaces, and parses the
        /// rest as an int. For example, "( fno = 12 )" gives 12. No '=' or a non-numeric tail gives
        /// 0.
        /// </summary>
        public static int GetFeatureNoInCondition(string sqlWhere)
        {
            int iColon = sqlWhere.LastIndexOf('=');
            int fno;
            if (iColon >= 0
                && int.TryParse(sqlWhere.Substring(iColon + 1, sqlWhere.Length - iColon - 1).Replace(")", "").Trim(), out fno))
            {
                return fno;
            }
            return 0;
        }

        public static string GetIntKeyFieldName(List<FieldSchema> schemas)
        {
            foreach (FieldSchema schema in schemas)
            {
                // The first key field whose DbType is "int" in any letter case wins. An empty
                // string means there is none.
                if (schema.IsKey && schema.DbType.ToLower() == "int")
                {
                    return schema.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Splitting runs from the end: first at "where", then the part before it at "from", then
        /// at "select". A field list of "*" leaves fieldNames empty, and the result is true only
        /// when a where part was found.
        /// </summary>
        public static bool ExtractWhereFromSelectSql(string sql, out List<string> fieldNames, out string tableName, out string where)
        {
            fieldNames = new List<string>();
            string lastPart;
            StringHelper.SplitNoCase(sql, "where", out lastPart, out where);
            StringHelper.SplitNoCase(lastPart, "from", out lastPart, out tableName);
            tableName = ClearUselessChars(tableName);
            string fieldNameString;
            StringHelper.SplitNoCase(lastPart, "select", out lastPart, out fieldNameString);
            fieldNameString = ClearUselessChars(fieldNameString);
            if (fieldNameString != "*")
            {
                string[] fieldNamesArray = fieldNameString.Split(',');
                foreach (string fieldName in fieldNamesArray)
                {
                    fieldNames.Add(fieldName.Trim());
                }
            }
            return !string.IsNullOrEmpty(where);
        }

        public static bool ExtractWhereCompare(string sqlWhere, out string fieldName, out string fieldValue)
        {
            fieldName = "";
            fieldValue = "";
            sqlWhere = ClearUselessChars(sqlWhere);
            // Only the text before the first '=' and the text between it and the next '=' are
            // used. For example, "[Name] = 'abc'" gives Name and abc.
            string[] parts = sqlWhere.Split('=');
            if (parts.Length > 1)
            {
                fieldName = parts[0].Trim();
                fieldValue = parts[1].Trim();
                return true;
            }
            return false;
        }

        public static bool ExtractWhereIn(string sqlWhere, out string fieldName, out StringHashSet fieldValues)
        {
            fieldName = "";
            fieldValues = new StringHashSet();
            // Removed characters become spaces here, so "id in(1,2)" still contains " in " after
            // clearing. That gives field id and values 1 and 2.
            sqlWhere = ClearUselessChars(sqlWhere, " ");
            string valueString;
            StringHelper.SplitNoCase(sqlWhere, " in ", out fieldName, out valueString);
            if (!string.IsNullOrEmpty(valueString))
            {
                foreach (string part in StringHelper.FilterEmptyParts(valueString.Split(',')))
                {
                    string value = part.Trim();
                    fieldValues.Add(value);
                }
                return true;
            }
            return false;
        }

        private static string ClearUselessChars(string src, string destValue = "")
        {
            src = src.Replace("'", destValue);
            src = src.Replace(")", destValue);
            src = src.Replace("(", destValue);
            src = src.Replace("]", destValue);
            src = src.Replace("[", destValue);
            src = src.Trim();
            return src;
        }
    }
}
