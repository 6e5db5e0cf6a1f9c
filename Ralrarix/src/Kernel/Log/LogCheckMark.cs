using System;
using Newtonsoft.Json;

namespace Ralrarix.Kernel.Log
{
    public class LogCheckMark : ImmutableNoObject
    {
        /// <summary>
        /// Holds the log item count at the moment the mark was made; rollback uses it as the item
        /// position.
        /// </summary>
        public int ItemId; // this is the pos to restore to, if uses Undo Db Log Operation, ItemId's data will not be used, because Db will create new id
        public string Name = "";
        public string User = "";
        public string Description = "";
        public DateTime Time = DateTime.Now;

        public LogCheckMark() { }
        public void SetData(string name, int itemId, string user, string description = "")
        {
            this.Name = name;
            this.ItemId = itemId;
            this.User = user;
            this.Description = description;
        }

        public static LogCheckMark CreateFromClone(LogCheckMark checkMark)
        {
            // No is copied too, so the clone keeps the same place in the mark list.
            return new LogCheckMark()
            {
                No = checkMark.No,
                ItemId = checkMark.ItemId,
                Name = checkMark.Name,
                User = checkMark.User,
                Description = checkMark.Description,
                Time = checkMark.Time
            };
        }
    }
}
