/*
 * Adds change logging to MemoryLineSetStorage with copy semantics. GetNode, GetLine and both Enum
 * methods return clones, adds and modifies store clones, and each add, modify and delete of an
 * existing item pushes a log item holding a clone onto a MemoryLogManager. Each item points at a
 * node or line log data set bound to this storage, so undo and redo run through the base class's
 * internal Log hooks. A caller editing a returned object must write it back through ModifyNode or
 * ModifyLine.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Log;

namespace Ralrarix.GeoData.Topology.Storage
{
    public class MemoryLineSetStorageLog<TNode, TLine> : MemoryLineSetStorage<TNode, TLine>
        where TNode : class, ITopoNode, new()
        where TLine : class, ITopoLine, new()
    {
        private MemoryLogManager _logManager = new MemoryLogManager();

        private MemoryLineSetStorageNodeLogDataSet<TNode, TLine> _nodeLogDataSet;
        private MemoryLineSetStorageLineLogDataSet<TNode, TLine> _lineLogDataSet;

        public MemoryLineSetStorageLog()
        {
            CreateLogDataSet();
        }

        private void CreateLogDataSet()
        {
            _nodeLogDataSet = new MemoryLineSetStorageNodeLogDataSet<TNode, TLine>(this);
            _lineLogDataSet = new MemoryLineSetStorageLineLogDataSet<TNode, TLine>(this);
        }

        public override ILogManager LogManager { get { return _logManager; } }

        #region Get/Set

        public override TNode GetNode(int no)
        {
            TNode node = base.GetNode(no);
            if (node == null)
            {
                return SystemHelper.NullObject<TNode>();
            }
            // A clone, so edits to the returned node change nothing stored until ModifyNode writes
            // them.
            return (TNode)node.CreateFromClone();
        }

        public override TLine GetLine(int no)
        {
            TLine line = base.GetLine(no);
            if (line == null)
            {
                return SystemHelper.NullObject<TLine>();
            }
            return (TLine)line.CreateFromClone();
        }

        public override List<TNode> EnumNodes()
        {
            List<TNode> nodes = base.EnumNodes();
            List<TNode> cloneNodes = new List<TNode>();

            foreach (TNode node in nodes)
            {
                TNode cloneNode = (TNode)node.CreateFromClone();
                cloneNodes.Add(cloneNode);
            }

            return cloneNodes;
        }

        public override List<TLine> EnumLines()
        {
            List<TLine> lines = base.EnumLines();
            List<TLine> cloneLines = new List<TLine>();
            foreach (TLine line in lines)
            {
                TLine cloneLine = ((TLine)line.CreateFromClone());
                cloneLines.Add(cloneLine);
            }
            return cloneLines;
        }

        #endregion

        #region Add/Modify/Delete

        public override int AddNode(TNode node)
        {
            if ((object)node == null) return 0;

            // The clone is stored and numbered, and its number is copied back so the caller's
            // object carries it too.
            node.No = base.AddNode((TNode)node.CreateFromClone());

            // Logs a clone of the stored node.
            _logManager.PushItem(new LogItem<TNode>(_nodeLogDataSet, LogItemType.Added, GetNode(node.No)));

            return node.No;
        }

        public override bool ModifyNode(TNode node)
        {
            // The log item is taken before the overwrite, so it holds the previous state that undo
            // restores.
            _logManager.PushItem(new LogItem<TNode>(_nodeLogDataSet, LogItemType.Modified, GetNode(node.No)));

            TNode cloneNode = (TNode)node.CreateFromClone();
            // Stored as a clone so later edits to the caller's node do not reach the table.
            _hashNodes[cloneNode.No] = cloneNode;

            return true;
        }

        public override bool DeleteNode(int nodeNo)
        {
            TNode data = GetNode(nodeNo);
            if (data == null) { return true; }
            // Logged before the base delete, so the item holds the node as it was.
            _logManager.PushItem(new LogItem<TNode>(_nodeLogDataSet, LogItemType.Deleted, data));

            return base.DeleteNode(nodeNo);
        }

        public override int AddLine(TLine line)
        {
            if ((object)line == null) return 0;

            line.No = base.AddLine((TLine)line.CreateFromClone());

            // GetLine after the add gives a clone of the numbered, stored line for the log item.
            _logManager.PushItem(new LogItem<TLine>(_lineLogDataSet, LogItemType.Added, GetLine(line.No)));

            return line.No;
        }

        public override bool ModifyLine(TLine line)
        {
            // Replaces the line in the table and in the pair lookup with a clone.
            _logManager.PushItem(new LogItem<TLine>(_lineLogDataSet, LogItemType.Modified, GetLine(line.No)));

            TLine cloneLine = (TLine)line.CreateFromClone();
            _hashLines[cloneLine.No] = cloneLine;

            return base.ModifyLine(cloneLine);
        }

        public override bool DeleteLine(int lineNo)
        {
            TLine data = GetLine(lineNo);
            if (data == null) { return false; }

            // Logged first, while the line can still be read, then removed by the base.
            _logManager.PushItem(new LogItem<TLine>(_lineLogDataSet, LogItemType.Deleted, data));

            return base.DeleteLine(lineNo);
        }

        #endregion

        public override void Clear()
        {
            // Only the stored data is cleared; log items stay until ClearLog.
            base.Clear();
        }

        #region Log Support

        public bool EnumUpdatedNos(out HashSet<int> addNos, out HashSet<int> deleteNos, out HashSet<int> modifyNos)
        {
            // The log manager reports the added, deleted and modified numbers from its pushed
            // items.
            return _logManager.EnumUpdatedNos(out addNos, out deleteNos, out modifyNos);
        }

        public void ClearLog()
        {
            _logManager.Clear();
        }

        #endregion


    }
}
