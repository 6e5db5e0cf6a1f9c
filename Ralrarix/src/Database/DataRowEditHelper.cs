/*
 * Compares an edited DataRowEdit with its source field by field, either to tell whether anything
 * changed or to build a smaller row that holds only the changed fields.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;


namespace Ralrarix.Database
{
    /// <summary>
    /// DataRow的编辑辅助函数
    /// </summary>
    public class DataRowEditHelper
    {
        /// <summary>
        /// Walks only the field names of rowAfterEdit and compares the two rows by their
        /// ConvertHelper.ToSafeString forms, so values of different types count as equal when their
        /// string forms match. It returns true at the first difference and false when every field
        /// matches.
        /// </summary>
        public static bool IsValueModified(DataRowEdit srcRow, DataRowEdit rowAfterEdit)
        {
            List<string> names = rowAfterEdit.EnumFieldNames();
            foreach (string name in names)
            {
                if (ConvertHelper.ToSafeString(srcRow[name]) != ConvertHelper.ToSafeString(rowAfterEdit[name]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 创建一个行记录，其中包含编辑中发生改变的字段值，
        /// 但行的主键值/Key等字段都没有改变过
        /// </summary>
        public static DataRowEdit CreateRowWithModifiedValue(DataRowEdit srcRow, DataRowEdit rowAfterEdit)
        {
            if (srcRow == null || rowAfterEdit == null)
            { return null; }
            List<string> fieldNames = rowAfterEdit.EnumFieldNames();
            List<string> fieldNames2 = new List<string>();
            foreach (string fieldName in fieldNames)
            {
                if (ConvertHelper.ToSafeString(srcRow[fieldName]) != ConvertHelper.ToSafeString(rowAfterEdit[fieldName]))
                {
                    fieldNames2.Add(fieldName);
                }
            }
            // Null also stands for "nothing changed", so callers must check for null rather than
            // for an empty row.
            if (fieldNames2.Count <= 0)
            {
                return null;
            }

            DataRowEdit ret = new DataRowEdit(fieldNames2);
            ret.SetValues(rowAfterEdit);
            return ret;

        }
    }
}
