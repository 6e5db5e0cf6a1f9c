/*
 * Converts DataRow fields and plain objects to strings without throwing. The Safe variants turn
 * any lookup failure into null, and the NotNull variants then turn null into an empty string.
 */
using System.Data;


namespace Ralrarix.Database
{
	public class DbDataUtil
	{
        public static string ToSafeNotNullString(DataRow dataRow, string fieldName)
        {
            return ToNotNullString(ToSafeString(dataRow, fieldName));
        }

        /// <summary>
        /// Any exception from the column lookup, such as an unknown name, yields null. A DBNull
        /// field gives DBNull's own ToString result, which is an empty string, not null.
        /// </summary>
        public static string ToSafeString(DataRow dataRow, string fieldName)
        {
            try
            {
                return ToSafeString(dataRow[fieldName]);
            }
            catch
            {
                return null;
            }
        }

        private static string ToNotNullString(string str)
        {
            return (str != null) ? str : "";
        }

        public static string ToSafeNotNullString(DataRow dataRow, int fieldIndex)
        {
            return ToNotNullString(ToSafeString(dataRow, fieldIndex));
        }

        public static string ToSafeString(DataRow dataRow, int fieldIndex)
        {
            try
            {
                return ToSafeString(dataRow[fieldIndex]);
            }
            catch
            {
                return null;
            }
        }

        public static string ToSafeNotNullString(object o)
        {
            return ToNotNullString(ToSafeString(o));
        }

        public static string ToSafeString(object o)
        {
            if (o == null)
            {
                return null;
            }
            
            return o.ToString();
        }

        /// <summary>
        /// Writes the key only when the field is null or its text is empty, so a key already in the
        /// row is kept. DBNull counts as empty.
        /// </summary>
        public static void SafeSaveKeyValue(IDbRow dbRow, string keyFieldName, object keyValue)
        {
            if (dbRow[keyFieldName] == null ||
                string.IsNullOrEmpty(dbRow[keyFieldName].ToString()))
            {
                dbRow[keyFieldName] = keyValue;
            }
        }

        public static bool IsEmptyString(string s)
        {
            return string.IsNullOrEmpty(s);
        }
	}
    
}
