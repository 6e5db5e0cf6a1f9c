/*
 * Connects MemoryLineSetStorage's internal node hooks to IRevertibleDataSet for logged node
 * changes. Undo and redo share hooks in mirror image. Undoing a delete and redoing an add both put
 * the logged node back into the node table. Undoing an add and redoing a delete both remove it by
 * number. These hooks change only the node table, not the node index or the bounds.
 */
using Ralrarix.Kernel.Log;
using Ralrarix.GeoData.Topology.Storage;

namespace Ralrarix.GeoData.Topology.Storage
{
    public partial class MemoryLineSetStorageNodeLogDataSet<TNode, TLine> : IRevertibleDataSet<TNode>
        where TNode : class, ITopoNode, new()
        where TLine : class, ITopoLine, new()
    {
        private MemoryLineSetStorage<TNode, TLine> _topoStorage;

        public MemoryLineSetStorageNodeLogDataSet(MemoryLineSetStorage<TNode, TLine> topoStorage)
        {
            _topoStorage = topoStorage;
        }

        public void UndoAdd(TNode data)
        {
            _topoStorage.LogNodeUndoAdd(data);
        }

        public void UndoDelete(TNode data)
        {
            _topoStorage.LogNodeUndoDelete(data);
        }

        public void UndoModify(TNode data)
        {
            _topoStorage.LogNodeUndoModify(data);
        }

        public void RedoAdd(TNode data)
        {
            _topoStorage.LogNodeUndoDelete(data);
        }

        public void RedoDelete(TNode data)
        {

            _topoStorage.LogNodeUndoAdd(data);
        }

        public void RedoModify(TNode data)
        {
            TNode _curNode = _topoStorage.LogNodeGetData(data.No);
            _topoStorage.LogNodeUndoModify(TopoStorageHelper.CloneNode<TNode, TLine>(_curNode));
        }
    }
}
