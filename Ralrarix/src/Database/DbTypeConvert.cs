/*
 * Maps between database type names, .NET types and FoxPro DBF field codes. BaseTypeName reduces a
 * type string to its lowercase first word. ToSysType and ToFoxDbfType switch on that word, and
 * ParseValueByDbType depends on it through ToSysType. As a result "VARCHAR(50)" and "varchar (50)"
 * resolve the same way. ParseValueByDbType uses ToSysType to choose a parser, while ToDatabaseType
 * maps in the other direction, from a .NET type's full name.
 */
using System;
using System.Globalization;

namespace Ralrarix.Database
{
    /// <summary>
    /// 数据库类型、系统类型、FoxPro DBF类型之间的转换
    /// </summary>
    public static class DbTypeConvert
    {
        /// <summary>
        /// 取类型单词，"varchar(50)" 得到 "varchar"
        /// </summary>
        private static string BaseTypeName(string dbType)
        {
            if (string.IsNullOrEmpty(dbType))
            {
                return "";
            }
            // Lowercasing makes the matching case-insensitive, and the cut happens at the first
            // '(' or space: "Decimal(10, 2)" gives "decimal" and "double precision" gives
            // "double".
            string name = dbType.Trim().ToLower();
            int pos = name.IndexOfAny(new char[] { '(', ' ' });
            if (pos >= 0)
            {
                name = name.Substring(0, pos);
            }
            return name;
        }

        /// <summary>
        /// 数据库类型对应的系统类型，不认识的类型按字符串处理
        /// </summary>
        public static Type ToSysType(string dbType)
        {
            // For example, "numeric(12,3)" gives Double, while anything unlisted, such as
            // "varchar" or "xml", gives String.
            switch (BaseTypeName(dbType))
            {
                case "int":
                case "integer":
                    return typeof(Int32);
                case "smallint":
                    return typeof(Int16);
                case "bigint":
                    return typeof(Int64);
                case "tinyint":
                    return typeof(Byte);
                case "bit":
                case "logical":
                case "boolean":
                    return typeof(Boolean);
                case "float":
                case "double":
                case "real":
                case "decimal":
                case "numeric":
                case "money":
                    return typeof(Double);
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                case "date":
                    return typeof(DateTime);
                case "uniqueidentifier":
                    return typeof(Guid);
                case "image":
                case "binary":
                case "varbinary":
                    return typeof(byte[]);
                default:
                    return typeof(String);
            }
        }

        /// <summary>
        /// 按数据库类型把文本转换成值；空文本的非字符串类型为null，转换失败时保留原文本
        /// </summary>
        public static object ParseValueByDbType(string dbType, string text)
        {
            Type sysType = ToSysType(dbType);
            // String types return the text unchanged, including null and "".
            if (sysType == typeof(String))
            {
                return text;
            }
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (sysType == typeof(Int32))
            {
                int val;
                // Out-of-range text, such as "3000000000" for int, fails here and falls through to
                // return the text.
                if (int.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(Int16))
            {
                short val;
                if (short.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(Int64))
            {
                long val;
                if (long.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(Byte))
            {
                byte val;
                if (byte.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(Boolean))
            {
                bool val;
                if (bool.TryParse(text, out val)) return val;
                // bool.TryParse accepts "true" and "false" in any letter case, and "1" and "0" are
                // added here; anything else, such as "T", stays text.
                if (text == "1") return true;
                if (text == "0") return false;
            }
            else if (sysType == typeof(Double))
            {
                double val;
                // Invariant culture is tried first so "1.5" parses on any system; the second
                // attempt uses the current culture's number rules.
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out val)) return val;
                if (double.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(DateTime))
            {
                DateTime val;
                // Uses the current culture, so the accepted date formats follow the system
                // settings.
                if (DateTime.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(Guid))
            {
                Guid val;
                if (Guid.TryParse(text, out val)) return val;
            }
            else if (sysType == typeof(byte[]))
            {
                try
                {
                    // Binary values are expected as Base64; text that is not valid Base64 is
                    // caught and returned as is.
                    return Convert.FromBase64String(text);
                }
                catch (FormatException)
                {
                }
            }
            // Reached only when parsing failed, so a caller can receive a string for a numeric or
            // date column.
            return text;
        }

        /// <summary>
        /// 系统类型全名转换成数据库类型，例如 "System.Int32" 得到 "int"
        /// </summary>
        public static string ToDatabaseType(string sysTypeFullName)
        {
            // Names must match exactly and case-sensitively, and anything else, "System.String"
            // included, maps to "text". ToSysType turns "real" and "decimal" into Double, so
            // Single and Decimal do not round-trip.
            switch (sysTypeFullName)
            {
                case "System.Int32":
                    return "int";
                case "System.Int16":
                    return "smallint";
                case "System.Int64":
                    return "bigint";
                case "System.Byte":
                    return "tinyint";
                case "System.Boolean":
                    return "bit";
                case "System.Single":
                    return "real";
                case "System.Double":
                    return "float";
                case "System.Decimal":
                    return "decimal";
                case "System.DateTime":
                    return "datetime";
                case "System.Guid":
                    return "uniqueidentifier";
                case "System.Byte[]":
                    return "image";
                default:
                    return "text";
            }
        }

        /// <summary>
        /// 数据库类型转换成FoxPro DBF的字段类型
        /// </summary>
        public static string ToFoxDbfType(string dbType)
        {
            // Examples: "smallint" gives "I", "bigint" gives "N(20,0)", "money" gives "B",
            // "datetime" gives "T", "nvarchar(40)" gives "C(40)", and an unknown type gives
            // "C(254)".
            string baseName = BaseTypeName(dbType);
            switch (baseName)
            {
                case "int":
                case "integer":
                case "smallint":
                case "tinyint":
                    return "I";
                case "bigint":
                    return "N(20,0)";
                case "bit":
                case "logical":
                case "boolean":
                    return "L";
                case "float":
                case "double":
                case "real":
                case "decimal":
                case "numeric":
                case "money":
                    return "B";
                case "date":
                    return "D";
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                    return "T";
                case "text":
                case "ntext":
                    return "M";
                case "image":
                case "binary":
                case "varbinary":
                    return "G";
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                    {
                        //保留给出的长度，DBF字符字段最长254
                        int length = 254;
                        // The width is read from the original string between the first '(' and the
                        // first ')'. "varchar(300)" gives C(254); "varchar(max)", a bare "char"
                        // and "char(0)" also give C(254), since only a positive parsed width is
                        // kept.
                        int pos = dbType.IndexOf('(');
                        int close = dbType.IndexOf(')');
                        int parsed;
                        if (pos >= 0 && close > pos && int.TryParse(dbType.Substring(pos + 1, close - pos - 1).Trim(), out parsed) && parsed > 0)
                        {
                            length = Math.Min(parsed, 254);
                        }
                        return "C(" + length + ")";
                    }
                default:
                    return "C(254)";
            }
        }
    }
}
