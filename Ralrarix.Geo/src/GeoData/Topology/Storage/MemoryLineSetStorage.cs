/*
 * Holds topology nodes and lines in memory, keyed by number. Beside the two tables it keeps a
 * quad-tree index of node positions for SelectNodes, a bounding rectangle of node positions, and
 * an order-independent node-pair table that GetLineByNode answers from. Nodes and lines draw
 * numbers from one shared counter. Line adds, modifies, deletes and the line undo hooks update the
 * pair table together with the line table, while LoadFromStorage fills the tables first and
 * rebuilds the pair table at the end. Subclasses override the virtual members to add cloning and
 * logging.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Log;
using System.Windows;

namespace Ralrarix.GeoData.Topology.Storage
{
    public class MemoryLineSetStorage<TNode, TLine> : ITopoLineSetStorage<TNode, TLine>
        where TNode : class, ITopoNode, new()
        where TLine : class, ITopoLine, new()
    {
        protected Hashtable<int, TNode> _hashNodes = new Hashtable<int, TNode>();
        protected Hashtable<int, TLine> _hashLines = new Hashtable<int, TLine>();
        /// <summary>
        /// Entries are added on each node add and load but removed only by Clear, so the index can
        /// hold numbers no longer in _hashNodes.
        /// </summary>
        private QuadTreeTopoNodeIndex<TNode> _nodeIndex = new QuadTreeTopoNodeIndex<TNode>();
        private bool _isNodeIndexEabled = true;
        /// <summary>
        /// Shared by nodes and lines; starts at 1, and AllocNo keeps it above each number passed
        /// through it.
        /// </summary>
        private int _nextAllocNo = 1;
        private Rect _bounds;
        /// <summary>
        /// Keyed by an order-independent pair of a line's Start and End, so (a, b) and (b, a) find
        /// the same line; a later line with the same pair replaces the earlier one.
        /// </summary>
        private Hashtable<Int64Handle, TLine> _hashNode2Line = new Hashtable<Int64Handle, TLine>();

        public MemoryLineSetStorage()
        {
        }

        public void DisableNodeIndex()
        {
            _isNodeIndexEabled = false;
        }

        #region Raw Get/Set

        internal TNode LogNodeGetData(int no)
        {
            return _hashNodes[no];
        }

        internal void LogNodeUndoModify(TNode data)
        {
            // replace node to prevent node cache reference
            if (_hashNodes[data.No] != null)
            {
                _hashNodes[data.No] = (TNode)data.CreateFromClone();
            }

        }

        internal void LogNodeUndoDelete(TNode data)
        {
            _hashNodes[data.No] = data;
        }

        internal void LogNodeUndoAdd(TNode data)
        {
            _hashNodes.Remove(data.No);
        }

        internal TLine LogLineGetData(int no)
        {
            return _hashLines[no];
        }

        internal void LogLineUndoModify(TLine data)
        {
            // replace node to prevent node cache reference
            if (_hashLines[data.No] != null)
            {
                // The mapping of the line now stored is removed first, because the logged version
                // may join a different node pair and the old pair would otherwise still point at a
                // replaced line.
                RemoveNode2LineMapping(_hashLines[data.No]);
                _hashLines[data.No] = (TLine)data.CreateFromClone();
                AddNode2LineMapping(_hashLines[data.No]);
            }
        }

        internal void LogLineUndoDelete(TLine data)
        {
            _hashLines[data.No] = data;
            AddNode2LineMapping(data);
        }

        internal void LogLineUndoAdd(TLine data)
        {
            _hashLines.Remove(data.No);
            RemoveNode2LineMapping(data);
        }

        #endregion

        /// <summary>
        /// The setter only raises the counter: with 10 stored, setting 5 keeps 10 and setting 20
        /// gives 20.
        /// </summary>
        public virtual int NextNo { get { return _nextAllocNo; } set { _nextAllocNo = Math.Max(_nextAllocNo, value); } }

        public virtual ILogManager LogManager { get { return null; } }

        public virtual int NodeCount { get { return _hashNodes.Count; } }

        public virtual int LineCount { get { return _hashLines.Count; } }

        public virtual Rect Bounds
        {
            get { return _bounds; }
        }

        #region Get/Set

        public virtual TNode GetNode(int no)
        {
            return _hashNodes[no];
        }

        public virtual TLine GetLine(int no)
        {
            return _hashLines[no];
        }

        public virtual List<TNode> EnumNodes()
        {
            return _hashNodes.EnumValues();
        }

        public virtual List<TLine> EnumLines()
        {
            return _hashLines.EnumValues();
        }

        #endregion

        #region Add/Modify/Delete

        public virtual int AddNode(TNode node)
        {
            if ((object)node == null) return 0;

            // Always assigns a fresh number, overwriting any No the caller set.
            AllocNo(node, true);

            _hashNodes[node.No] = node;
            _nodeIndex.Add(node);

            // Count is 1 right after the first insert, so bounds start as a zero-size rectangle at
            // that node and then grow with Rect.Union; for example, nodes at (0,0) then (4,2) give
            // x 0, y 0, width 4, height 2.
            if (_hashNodes.Count <= 1)
                _bounds = new Rect(node.Position.X, node.Position.Y, 0, 0);
            else
                _bounds.Union(new Rect(node.Position.X, node.Position.Y, 0, 0));

            return node.No;
        }

        public virtual bool ModifyNode(TNode node)
        {
            return true;
        }


        public virtual bool DeleteNode(int nodeNo)
        {
            // Deleting an absent number still reports success; bounds and the node index are left
            // as they are.
            if (GetNode(nodeNo) == null) { return true; }
            _hashNodes.Remove(nodeNo);
            return true;
        }

        public virtual int AddLine(TLine line)
        {
            if ((object)line == null) return 0;

            AllocNo(line, true);

            _hashLines[line.No] = line;
            AddNode2LineMapping(line);

            return line.No;
        }

        public virtual bool ModifyLine(TLine line)
        {
            AddNode2LineMapping(line);
            return true;
        }

        public virtual bool DeleteLine(int lineNo)
        {
            TLine line = GetLine(lineNo);
            if (line == null) { return false; }
            // Mapping removal needs the stored line's Start and End, so it runs before the line
            // leaves the table.
            RemoveNode2LineMapping(line);

            _hashLines.Remove(lineNo);

            return true;
        }

        #endregion

        public virtual void Clear()
        {
            // Numbering restarts at 1 together with emptying every table and the index; the bounds
            // keep their last value.
            _nextAllocNo = 1;
            _hashNodes.Clear();
            _hashLines.Clear();
            _hashNode2Line.Clear();
            _nodeIndex.Clear();
        }

        public void LoadFromStorage(List<TNode> nodes, List<TLine> lines)
        {
            Clear();

            List<TNode> cloneNodes = new List<TNode>();
            foreach (TNode node in nodes)
            {
                // The stored objects are clones, so the caller's lists stay separate from the
                // storage.
                TNode cloneNode = (TNode)node.CreateFromClone();
                cloneNodes.Add(cloneNode);
            }

            List<TLine> cloneLines = new List<TLine>();
            foreach (TLine line in lines)
            {
                TLine cloneLine = ((TLine)line.CreateFromClone());
                cloneLines.Add(cloneLine);
            }

            // nodes
            List<System.Windows.Point> pts = new List<System.Windows.Point>();
            foreach (TNode node in cloneNodes)
            {
                // Loaded numbers are kept and the counter moves past them; only No 0 gets a new
                // number. For example, nodes 3 and 7 followed by a line with No 0 give the line
                // number 8.
                AllocNo(node, false);

                _hashNodes[node.No] = node;
                _nodeIndex.Add(node);

                pts.Add(node.Position);
            }

            _bounds = Math2.CalcRange(pts.ToArray());

            // line
            foreach (TLine line in cloneLines)
            {
                AllocNo(line, false);

                _hashLines[line.No] = line;
            }

            BuildNodeToLineHash();
        }

        #region Select

        public List<TNode> SelectNodes(Rect range)
        {
            if (_isNodeIndexEabled)
            {
                // Index hits are kept only if their number is still in _hashNodes, and the table's
                // object is returned through GetNode, which a subclass may override.
                List<TNode> nodeIndexResult = _nodeIndex.Select(range);
                List<TNode> ret = new List<TNode>();
                foreach (TNode node in nodeIndexResult)
                {
                    if (_hashNodes.ContainsKey(node.No))
                    {
                        ret.Add(GetNode(node.No));
                    }
                }
                return ret;
            }
            else
            {
                List<TNode> ret = new List<TNode>();
                foreach (TNode node in _hashNodes.Values)
                {
                    if (range.Contains(node.Position)) { ret.Add(node); }
                }
                return ret;
            }
        }

        public List<TLine> SelectLines(Rect range)
        {
            List<TLine> ret = new List<TLine>();
            foreach (TLine line in _hashLines.Values)
            {
                if (Math2.RectIntersectsLine(range, line.Points)) { ret.Add(line); }
            }
            return ret;
        }

        #endregion

        #region Node-Line Mapping

        /// <summary>
        /// A forced or unnumbered object takes the counter value and advances it; any other object
        /// keeps its No and pushes the counter past it.
        /// </summary>
        private void AllocNo(INoObject obj, bool isForceAllocNew)
        {
            if (isForceAllocNew || obj.No == 0)
            {
                obj.No = _nextAllocNo;
                _nextAllocNo++;
            }
            else
            {
                if (obj.No >= _nextAllocNo)
                {
                    _nextAllocNo = obj.No + 1;
                }
            }
        }



        /// <summary>
        /// Either node order finds the same line; callers treat a null result as no line.
        /// </summary>
        public TLine GetLineByNode(int beginNo, int endNo)
        {
            return _hashNode2Line[IdPairHelper.FormNonDirectedIdPair((uint)beginNo, (uint)endNo)];
        }

        public void BuildNodeToLineHash()
        {
            _hashNode2Line.Clear();
            List<TLine> lines = EnumLines();
            // Sorting makes the result independent of table order: when two lines share a node
            // pair, the one sorted last by INoObjectComparer keeps the key.
            lines.Sort(new INoObjectComparer());
            foreach (TLine line in lines)
            {
                AddNode2LineMapping(line);
            }
        }

        private void AddNode2LineMapping(TLine line)
        {
            _hashNode2Line[IdPairHelper.FormNonDirectedIdPair((uint)line.Start, (uint)line.End)] = line;
        }

        private void RemoveNode2LineMapping(TLine line)
        {
            _hashNode2Line.Remove(IdPairHelper.FormNonDirectedIdPair((uint)line.Start, (uint)line.End));
        }
        #endregion
    }
}
