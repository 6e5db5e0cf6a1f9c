/*
 * Records one add, delete or modify operation on an IRevertibleDataSet and replays it backwards or
 * forwards. The constructor stores a clone of the record. Every Undo or Redo hands the data set a
 * fresh clone, so the stored snapshot never leaves this object. Redo of an add or delete reuses
 * the opposite undo call on the data set.
 */
using System;
using Newtonsoft.Json;


namespace Ralrarix.Kernel.Log
{
    public class LogItem<T> : ImmutableNoObject, ILogItem where T : class, ICloneableNoObject
    {
        public readonly IRevertibleDataSet<T> DataSet;
        public readonly LogItemType Type;
        public readonly T Data;
        public DateTime Time = DateTime.Now;

        // for modification, record mement to be used
        private T _dataModify;

        public LogItem(IRevertibleDataSet<T> dataSet, LogItemType type, T data)
        {
            this.DataSet = dataSet;
            this.Type = type;
            // Cloned so that later edits to the caller's object do not change what the log
            // replays.
            this.Data = SystemHelper.CastObject<T>(data.CreateFromClone()); // clone the current
        }

        LogItemType ILogItem.LogType { get { return this.Type; } }
        public int DataId { get { return Data.No; } }

        public void Undo()
        {
            T data = this.CloneData(this.Data);
            switch (this.Type)
            {
                case LogItemType.Add:
                    DataSet.UndoAdd(data);
                    break;
                case LogItemType.Delete:
                    DataSet.UndoDelete(data);
                    break;
                case LogItemType.Modify:
                    if (this._dataModify == null)
                    {
                        // Before the first undo, keep a clone of the record's current state in the
                        // data set so Redo can put it back; later undos keep that first capture.
                        this._dataModify = SystemHelper.CastObject<T>(DataSet.GetData(Data.No).CreateFromClone());
                    }
                        DataSet.UndoModify(data);
                    break;
                default:
                    break;
            }
        }

        public void Redo()
        {
            T data = this.CloneData(Data);
            switch (this.Type)
            {
                case LogItemType.Add:
                    // Redoing an add puts the record back, which is what UndoDelete does.
                    DataSet.UndoDelete(data);
                    break;
                case LogItemType.Delete:
                    DataSet.UndoAdd(data);
                    break;
                case LogItemType.Modify:
                    // With no earlier undo there is no captured state, so Redo of a modify does
                    // nothing.
                    if (this._dataModify != null)
                    {
                        DataSet.UndoModify(this.CloneData(this._dataModify));
                    }
                    break;
                default:
                    break;
            }
        }


        #region private members

        private T CloneData(T srcData)
        {
            return SystemHelper.CastObject<T>(srcData.CreateFromClone());
        }
        #endregion
    }
}
