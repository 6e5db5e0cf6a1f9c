using System.Collections.Generic;
using Ralrarix.Kernel.Helper;
using Ralrarix.Database;

namespace Ralrarix.Kernel.Log
{
    /// <summary>
    /// 一个数据表中对数据操作记录检查项目。持久化方案依赖数据库、采用sql方式实现。
    /// </summary>
    class TableLogCheckMark : LogCheckMark, IDbRowPersist
    {
        /// <summary>
        /// Leaves every field at its default; Load fills them from a row.
        /// </summary>
        public TableLogCheckMark() { }

        public TableLogCheckMark(string name, int itemId, string description = "")
        {
            // The user is stored as an empty string here.
            SetData(name, itemId, description, "");
        }

        /// <summary>
        /// The id field is not written, so the table's identity column assigns it; Time is stored
        /// as text.
        /// </summary>
        public bool Save(IDbRow dbRow)
        {
            dbRow[TableLogFieldNames.NAME] = Name;
            dbRow[TableLogFieldNames.TIME] = Time.ToString();
            dbRow[TableLogFieldNames.ITEM_ID] = ItemId;
            dbRow[TableLogFieldNames.USER] = User;
            dbRow[TableLogFieldNames.DESCRIP] = Description;

            return true;
        }

        public bool Load(IDbRow dbRow)
        {
            // Every field goes through ToSafeString first, so numeric and date fields are parsed
            // from text; Time is only set through the ref argument.
            No = NumberHelper.ToInt(ConvertHelper.ToSafeString(dbRow[TableLogFieldNames.ID]));
            Name = ConvertHelper.ToSafeString(dbRow[TableLogFieldNames.NAME]);
            ItemId = NumberHelper.ToInt(ConvertHelper.ToSafeString(dbRow[TableLogFieldNames.ITEM_ID]));
            ConvertHelper.ToSafeDateTime(ConvertHelper.ToSafeString(dbRow[TableLogFieldNames.TIME]), ref Time);
            User = ConvertHelper.ToSafeString(dbRow[TableLogFieldNames.USER]);
            Description = ConvertHelper.ToSafeString(dbRow[TableLogFieldNames.DESCRIP]);

            return true;
        }

        /// <summary>
        /// The key is the database id that Load read into No.
        /// </summary>
        public object GetKeyValue()
        {
            return No;
        }

        /// <summary>
        /// Each item becomes a plain LogCheckMark through CreateFromClone, and the input order is
        /// kept.
        /// </summary>
        public static List<LogCheckMark> ToCheckMarks(List<TableLogCheckMark> tableCheckMarks)
        {
            List<LogCheckMark> checkMarks = new List<LogCheckMark>();
            foreach (var sqlCkm in tableCheckMarks)
            {
                checkMarks.Add(LogCheckMark.CreateFromClone(sqlCkm));
            }

            return checkMarks;
        }
    }
}
