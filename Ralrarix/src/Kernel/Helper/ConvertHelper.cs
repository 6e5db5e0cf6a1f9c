/*
 * Lenient conversions that swallow bad input. Strings that fail to parse become zero, null objects
 * become empty strings, and a date that fails to parse can fall back to a supplied default. The
 * file also turns database rows into objects that load themselves, wraps a string in a UTF-16
 * memory stream, builds observable collections from arrays or lists, and maps comparison enums to
 * SQL operator text.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using Ralrarix.Database;
using System.IO;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 转换辅助类
    /// </summary>
    public class ConvertHelper
    {
        #region 基础类型
        /// <summary>
        /// 转整数
        /// </summary>
        public static int ToInt(string str)
        {
            int result;
            // TryParse leaves 0 in result on failure or null, so "abc" and "" both give 0, the
            // same as a real "0".
            int.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// 转整数数组
        /// </summary>
        public static List<int> ToIntArray(List<string> strs)
        {
            List<int> result = new List<int>();
            foreach (string str in strs)
            {
                // Each string goes through ToInt, so the output has the same length and order as
                // the input, with 0 for unparsable entries.
                result.Add(ToInt(str));
            }
            return result;
        }

        /// <summary>
        /// 转浮点数
        /// </summary>
        public static double ToDouble(string str)
        {
            double result;
            // Parsing uses the current culture, and failure or null gives 0.
            double.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// 转浮点数数组
        /// </summary>
        public static List<double> ToDoubleArray(List<string> strs)
        {
            List<double> result = new List<double>();
            foreach (string str in strs)
            {
                result.Add(ToDouble(str));
            }
            return result;
        }

        /// <summary>
        /// 转字符串
        /// </summary>
        public static string ToSafeString(object val)
        {
            // Null becomes "" so callers can concatenate or compare without checking for null
            // first.
            if (val == null)
            {
                return "";
            }
            else
            {
                return val.ToString();
            }
        }

        /// <summary>
        /// 转字符串并去空格
        /// </summary>
        public static string SafeTrim(string val)
        {
            if (val == null)
            {
                // Unlike ToSafeString, null is passed back as null, not "".
                return null;
            }
            else
            {
                return val.Trim();
            }
        }

        /// <summary>
        /// 转字符串数组
        /// </summary>
        public static List<string> ToStringArray(List<object> vals)
        {
            List<string> result = new List<string>();
            foreach (object val in vals)
            {
                result.Add(ConvertHelper.ToSafeString(val));
            }
            return result;
        }

        /// <summary>
        /// 转时间
        /// </summary>
        public static bool ToSafeDateTime(string val, ref DateTime time, DateTime? defaultValue = null)
        {
            DateTime newTime;
            // A successfully parsed value wins, and the default is used only when parsing fails.
            // When false is returned, time keeps the value the caller passed in.
            if (DateTime.TryParse(val, out newTime))
            {
                time = newTime;
                return true;
            }
            else
            {
                if (defaultValue != null)
                {
                    time = defaultValue.Value;
                    return true;
                }
                return false;
            }
        }
        #endregion

        #region DataRow相关的
        /// <summary>
        /// DataRow转数据对象
        /// </summary>
        public static T RowToObject<T>(DataRowEdit dataRow, string objectTypeName) where T : IDbRowPersist, new()
        {
            // SystemHelper.NewObject builds the instance from objectTypeName, then the object
            // fills its own fields from the row through IDbRowPersist.Load.
            T t = SystemHelper.NewObject<T>(objectTypeName);
            t.Load(dataRow);
            return t;
        }

        /// <summary>
        /// DataRow转数据对象列表
        /// </summary>
        public static List<T> RowToObjects<T>(List<DataRowEdit> dataRows, string objectTypeName) where T : IDbRowPersist, new()
        {
            List<T> ts = new List<T>();
            foreach(DataRowEdit dataRow in dataRows)
            {
                // Each row gets a fresh object, and the result keeps the order of dataRows.
                T t = SystemHelper.NewObject<T>(objectTypeName);
                t.Load(dataRow);
                ts.Add(t);
            }
            return ts;
        }
        #endregion

        #region 字符和字符流的转化
        /// <summary>
        /// 将字符串转化为字符流
        /// </summary>
        public static Stream StringToStream(string str)
        {
            MemoryStream ms = new MemoryStream();
            // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so "ab" gives
            // 4 bytes; readers must decode with the same encoding.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(str);
            ms.Write(bytes, 0, bytes.Length);
            // Rewinding is needed because Write leaves the position at the end, and a reader would
            // otherwise see no data.
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        #endregion

        #region ObservableCollection集合转换
        /// <summary>
        /// 集合转换
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(T[] vals)
        {
            ObservableCollection<T> ocs;
            // A null array gives an empty collection instead of an exception.
            if (vals != null)
            {
                ocs = new ObservableCollection<T>(vals);
            }
            else
            {
                ocs = new ObservableCollection<T>();
            }
            return ocs;
        }

        /// <summary>
        /// 集合转换
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(List<T> vals)
        {
            ObservableCollection<T> ocs;
            // Same null handling as the array overload.
            if (vals != null)
            {
                ocs = new ObservableCollection<T>(vals);
            }
            else
            {
                ocs = new ObservableCollection<T>();
            }
            return ocs;
        }
        #endregion

        #region 数据库比较操作的转换
        /// <summary>
        /// 数据库比较操作的转换
        /// </summary>
        public static string ToStringCompareOper(ValueFieldCompareType compareOper)
        {
            // Any value not listed falls back to "=", the same as Equal.
            switch(compareOper)
            {
                case ValueFieldCompareType.Equal:
                    return "=";
                case ValueFieldCompareType.Greater:
                    return ">";
                case ValueFieldCompareType.GreaterAndEqual:
                    return ">=";
                case ValueFieldCompareType.Less:
                    return "<";
                case ValueFieldCompareType.LessAndEqual:
                    return "<=";
                default:
                    return "=";
            }
        }
        #endregion
    }
}
