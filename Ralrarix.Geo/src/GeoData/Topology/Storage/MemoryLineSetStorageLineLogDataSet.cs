/*
 * Connects MemoryLineSetStorage's internal line hooks to IRevertibleDataSet, so logged line
 * changes can be undone and redone. Redo reuses the opposite undo hook. Redoing an add reinserts
 * the logged line the way undoing a delete does, and redoing a delete removes it the way undoing
 * an add does. Both keep the line table and the node-pair lookup in step.
 */
using Ralrarix.Kernel.Log;
using Ralrarix.GeoData.Topology.Storage;

namespace Ralrarix.GeoData.Topology.Storage
{
    public partial class MemoryLineSetStorageLineLogDataSet<TNode, TLine> : IRevertibleDataSet<TLine>
        where TNode : class, ITopoNode, new()
        where TLine : class, ITopoLine, new()
    {
        private MemoryLineSetStorage<TNode, TLine> _topoStorage;

        public MemoryLineSetStorageLineLogDataSet(MemoryLineSetStorage<TNode, TLine> topoStorage)
        {
            _topoStorage = topoStorage;
        }

        public void UndoAdd(TLine data)
        {
            _topoStorage.LogLineUndoAdd(data);
        }

        public void UndoDelete(TLine data)
        {
            _topoStorage.LogLineUndoDelete(data);
        }

        public void UndoModify(TLine data)
        {
            _topoStorage.LogLineUndoModify(data);
        }

        public void RedoAdd(TLine data)
        {
            _topoStorage.LogLineUndoDelete(data);
        }

        public void RedoDelete(TLine data)
        {
            _topoStorage.LogLineUndoAdd(data);
        }

        public void RedoModify(TLine data)
        {
            TLine _curLine = _topoStorage.LogLineGetData(data.No);
            _topoStorage.LogLineUndoModify(TopoStorageHelper.CloneLine<TNode, TLine>(_curLine));
        }
    }
}
