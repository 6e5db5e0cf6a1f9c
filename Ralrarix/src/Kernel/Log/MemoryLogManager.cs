/*
 * Keeps an in-memory undo history made of two lists: log items numbered from 1, and check marks
 * that each record how many items existed when the mark was pushed. PushItem appends operations,
 * PushCheckMark closes a group of them, and Rollback moves the current mark backwards or forwards,
 * undoing or redoing the items between the two marks' item counts. If an item is pushed while the
 * current mark is not the last one, the later marks and their items are dropped first, so new work
 * replaces the redo history. Mark 1 is a base mark at item count 0, created lazily by
 * PushCheckMark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Log
{
    public class MemoryLogManager : IMemoryLogManager
    {
        /// <summary>
        /// This is the 1-based number of the mark the data currently matches; after Clear it is 1
        /// while _checkMarks is still empty.
        /// </summary>
        int _currentCheckMarkNo = 1;
        List<LogCheckMark> _checkMarks = new List<LogCheckMark>();
        List<ILogItem> _logItems = new List<ILogItem>();

        public MemoryLogManager()
        {
            Clear();
        }

        public virtual List<LogCheckMark> EnumCheckMarks()
        {
            // Returns a copy of the list, so callers cannot reorder or drop marks; the mark
            // objects themselves are shared.
            return new List<LogCheckMark>(this._checkMarks);
        }

        // return item no created
        public virtual int PushItem(ILogItem logItem)
        {
            if (logItem == null)
            {
                return 0;
            }
            // Redo history is dropped first, so the new item's number equals its position in the
            // trimmed list, starting at 1.
            CoordinateItemsEnd();
            _logItems.Add(logItem);
            logItem.No = this._logItems.Count;
            return logItem.No;
        }

        public virtual int PushCheckMark(string name = "", string description = "")
        {
            // Makes sure mark 1 (the base, before any item) exists before any other mark is added.
            InitFirstCheckMark();

            if (_logItems.Count <= 0) // no log item - don't need
            {
                return -1;
            }

            LogCheckMark curCheckMark = GetCurrentCheckMark();
            // Refused when the current mark already covers every item (e.g. 5 items and the last
            // mark at item 5), or when a rollback left later marks in place; both cases return -1.
            if (curCheckMark != null && (_logItems.Count <= curCheckMark.ItemId || this._currentCheckMarkNo < this._checkMarks.Count)) // no new log items
            {
                return -1;
            }

            LogCheckMark createdCheckMark = new LogCheckMark();
            createdCheckMark.Name = name;
            // The mark records the item count, so rolling back to it keeps items 1 to ItemId
            // applied.
            createdCheckMark.ItemId = this._logItems.Count;
            createdCheckMark.Description = description;
            _checkMarks.Add(createdCheckMark);
            createdCheckMark.No = this._checkMarks.Count;
            this._currentCheckMarkNo = createdCheckMark.No;
            return createdCheckMark.No;
        }

        public virtual bool Rollback(int step)
        {
            // Positive steps go back and negative steps go forward; e.g. with current mark 3,
            // Rollback(1) targets mark 2 and Rollback(-2) targets mark 5.
            int destMarkNo = this._currentCheckMarkNo - step; // rollback
            destMarkNo = NumberHelper.VerifyRange<int>(destMarkNo, 1, this._checkMarks.Count);

            // False comes back when there is no mark to reach or when no item lies between the two
            // marks.
            LogCheckMark checkMark = GetCheckMark(destMarkNo);
            if (checkMark != null)
            {
                return RollbackToCheckMark(checkMark.No);
            }

            return false;
        }

        public virtual void Clear()
        {
            _checkMarks = new List<LogCheckMark>();
            _logItems = new List<ILogItem>();
            _currentCheckMarkNo = 1;
        }


        #region helper

        void InitFirstCheckMark()
        {
            if (this._checkMarks.Count > 0)
            {
                return;
            }
            LogCheckMark createdCheckMark = new LogCheckMark();
            // The base mark stands before the first item, so rollback to it undoes every item.
            createdCheckMark.ItemId = 0;
            _checkMarks.Add(createdCheckMark);
            createdCheckMark.No = this._checkMarks.Count;
            this._currentCheckMarkNo = createdCheckMark.No;
        }

        bool RollbackToCheckMark(int destCheckMarkNo)
        {
            LogCheckMark srcMark = GetCurrentCheckMark();
            LogCheckMark destMark = GetCheckMark(destCheckMarkNo);
            if (destMark == null || srcMark == null)
            {
                return false;
            }
            int srcItemNo = srcMark.ItemId;
            int destItemNo = destMark.ItemId;

            // Marks with equal item counts give an empty list; the current mark then stays
            // unchanged and false is returned.
            List<ILogItem> rollbackItem = PrepareRollbackItems(srcItemNo, destItemNo);
            if (rollbackItem.Count <= 0)
            {
                return false;
            }
            // The direction follows the item counts, not the mark numbers.
            if(srcItemNo > destItemNo)
            {
                RollbackItems(rollbackItem);
            }
            else
            {
                RollForwardItems(rollbackItem);
            }

            // This is updated only on a real move, so later PushItem calls trim history relative
            // to this mark.
            this._currentCheckMarkNo = destCheckMarkNo;
            return true;
        }

        List<ILogItem> PrepareRollbackItems(int currentItemNo, int destItemNo)
        {
            List<ILogItem> logItems = new List<ILogItem>();
            // do backward
            if (currentItemNo > destItemNo)
            {
                // Going back from item 7 to a mark at 3 undoes items 7 down to 4, newest first. The
                // base mark (0) undoes everything down to item 1.
                int minItemNo = Math.Max(1, destItemNo);
                if (destItemNo > 0) // action for destination item wasn't finished
                {
                    // Item destItemNo belongs to the destination state and must stay applied, so
                    // undoing stops one above it.
                    minItemNo = minItemNo + 1;
                }
                for (int i = currentItemNo; i >= minItemNo; i--)
                {
                    // save current items
                    ILogItem item = GetLogItem(i);
                    if (item != null)
                    {
                        logItems.Add(item);
                    }
                }
            }
            else if (currentItemNo < destItemNo) // do forward
            {
                // Going forward from item 3 to item 7 redoes items 4 to 7, oldest first. From the
                // base mark it starts at item 1, and it never goes past the last item.
                int maxItemNo = Math.Min(_logItems.Count, destItemNo);
                if (currentItemNo > 0)
                {
                    // Skip the item the current mark already includes; from the base mark, i = 0
                    // finds no item and is passed over.
                    currentItemNo = currentItemNo + 1;
                }
                for (int i = currentItemNo; i <= maxItemNo; i++)
                {
                    // save current items
                    ILogItem item = GetLogItem(i);
                    if (item != null)
                    {
                        logItems.Add(item);
                    }
                }
            }
            return logItems;
        }

        // It uses the order of current check mark to previous check mark
        bool RollbackItems(List<ILogItem> items)
        {
            // Items arrive newest first, so each undo sees the state its own operation left.
            foreach (ILogItem item in items)
            {
                item.Undo();
            }
            return true;
        }

        // It uses the order of current check mark to next check mark
        bool RollForwardItems(List<ILogItem> items)
        {
            // Items arrive oldest first, so operations replay in their original order.
            foreach (ILogItem item in items)
            {
                item.Redo();
            }
            return true;
        }

        ILogItem GetLogItem(int no)
        {
            // Numbers are 1-based; 0, negatives or values past the end give null.
            if (no > 0 && no <= this._logItems.Count)
            {
                return this._logItems[no - 1];
            }
            return null;
        }

        LogCheckMark GetCurrentCheckMark()
        {
            return this.GetCheckMark(this._currentCheckMarkNo);
        }
        LogCheckMark GetCheckMark(int no)
        {
            if (no > 0 && no <= this._checkMarks.Count)
            {
                return this._checkMarks[no - 1];
            }
            return null;
        }

        // when there are some rollbacks and creates new operations, rearrange as the new sequence
        void CoordinateItemsEnd()
        {
            int lastCheckMarkNo = this._currentCheckMarkNo;
            // There is nothing to trim when the current mark is the last one or when the list is
            // empty.
            if (lastCheckMarkNo < this._checkMarks.Count) 
            {
                if (lastCheckMarkNo == 1) // clear all
                {
                    // Back at the base mark nothing survives, so both lists are emptied and the
                    // next PushCheckMark recreates the base mark.
                    Clear();
                }
                else
                {
                    // Example: with marks at items 0, 3 and 7 and current mark 2, marks 1 and 2
                    // and items 1 to 3 are kept, while mark 3 and items 4 to 7 are dropped.
                    List<LogCheckMark> newCheckMarks = new List<LogCheckMark>();
                    for (int i = 0; i < lastCheckMarkNo; i++)
                    {
                        LogCheckMark mark = this._checkMarks[i];
                        newCheckMarks.Add(mark);
                    }
                    _checkMarks = newCheckMarks;

                   // remove the others
                   int firstNo = 1;
                   if(_checkMarks.Count > 0)
                   {
                       // The kept items are those the last surviving mark covers, that is the
                       // first ItemId entries.
                       firstNo = _checkMarks[_checkMarks.Count - 1].ItemId;
                   }

                   List<ILogItem> newLogItems = new List<ILogItem>();
                   for (int i = 0; i < firstNo; i++)
                   {
                       newLogItems.Add(this._logItems[i]);
                   }
                   _logItems = newLogItems;
                }
            }
        }
        #endregion

        public bool EnumUpdatedNos(out HashSet<int> addNos, out HashSet<int> deleteNos, out HashSet<int> modifyNos)
        {
            addNos = new HashSet<int>();
            deleteNos = new HashSet<int>();
            modifyNos = new HashSet<int>();

            LogCheckMark curMark = this.GetCurrentCheckMark();
            // Returns false with three empty sets when no mark exists yet, for example right after
            // Clear.
            if (curMark == null)
            {
                return false;
            }

            int currentItemNo = curMark.ItemId;
            // Only items covered by the current mark count, so undone items are left out; one
            // DataId can land in several sets, e.g. when added and then modified.
            for(int i = 1; i <= currentItemNo; i++)
            {
                ILogItem item = this.GetLogItem(i);
                if(item != null)
                {
                   int patchNo = item.DataId;
                   switch (item.LogType)
                   {
                       case LogItemType.Add:
                           addNos.Add(patchNo);
                           break;
                       case LogItemType.Delete:
                           deleteNos.Add(patchNo);
                           break;
                       case LogItemType.Modify:
                           modifyNos.Add(patchNo);
                           break;
                       default:
                           break;
                   }
                }
            }
            return true;
        }
    }
}
