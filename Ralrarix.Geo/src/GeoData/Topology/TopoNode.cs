/*
 * A standalone topology node holding a key, a 3D position and the keys of its attached lines. Its
 * helpers walk, through a read-only line set, from a node to its lines and to the nodes at their
 * far ends. The instance helpers start from this node's own LineNos. The static helpers fetch the
 * node by key first and return an empty list when there is none.
 */
using System.Collections.Generic;
using System.Windows;

using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology
{
    public class TopoNode : ImmutableNoObject, ITopoNode, ICopyableNoObject<TopoNode>
    {
        private Point3 _position;

        public Point3 Position3
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        /// <summary>
        /// Every constructor starts it as an empty list.
        /// </summary>
        public List<int> LineNos { get; set; }

        public Point Position
        {
            // Builds the 2D position on every read.
            get { return _position.ToPoint(); }
        }

        public TopoNode()
        {
            LineNos = new List<int>();
        }

        public TopoNode(Point3 position)
            : this()
        {
            this.Position3 = position;
        }

        #region ITopoNode Members

        public GeoType GeoType
        {
            get { return GeoType.Point; }
        }
        #endregion

        #region ICopyableNoObject<TopoNode> Members

        public void CopyFrom(TopoNode src)
        {
            this.No = src.No;
            this.Position3 = src.Position3;
            // A new list is made, so the copy and its source do not share line keys.
            this.LineNos = new List<int>(src.LineNos);
        }

        #endregion

        #region ICloneableNoObject Members

        public virtual object CreateFromClone()
        {
            TopoNode newObj = new TopoNode();

            newObj.CopyFrom(this);

            return newObj;
        }
        #endregion

        public List<TLine> GetConnectedLines<TNode, TLine>(ITopoLineSetRead<TNode, TLine> lineSet)
            where TNode : ITopoNode
            where TLine : ITopoLine
        {
            List<TLine> lines = new List<TLine>();

            // Adds whatever GetLine returns for each key, including null, so the result has one
            // entry per key, in LineNos order.
            foreach (int lineNo in LineNos)
            {
                lines.Add(lineSet.GetLine(lineNo));
            }

            return lines;
        }

        public static List<TLine> GetConnectedLines<TNode, TLine>(ITopoLineSetRead<TNode, TLine> lineSet, int nodeNo)
            where TNode : ITopoNode
            where TLine : ITopoLine
        {
            TNode node = lineSet.GetNode(nodeNo);
            List<TLine> lines = new List<TLine>();

            // A missing node gives an empty list, and line keys with no line are skipped.
            if (node != null)
            {
                foreach (int lineNo in node.LineNos)
                {
                    TLine line = lineSet.GetLine(lineNo);

                    if (line != null)
                        lines.Add(line);
                }
            }

            return lines;
        }

        public List<TNode> GetConnectedNodes<TNode, TLine>(ITopoLineSetRead<TNode, TLine> lineSet)
            where TNode : ITopoNode
            where TLine : ITopoLine
        {
            List<TLine> lines = this.GetConnectedLines<TNode, TLine>(lineSet);
            List<TNode> nodes = new List<TNode>();

            foreach (TLine line in lines)
            {
                if (line == null)
                    continue;

                TNode otherNode;
                // The far node is Start unless Start is this node. A line from 4 to 9 seen from
                // node 9 gives node 4, and seen from node 4 gives node 9.
                if (line.Start != this.No)
                    otherNode = lineSet.GetNode(line.Start);
                else
                    otherNode = lineSet.GetNode(line.End);

                // The lookup result is added even when it is null. Two lines to the same neighbour
                // add it twice.
                nodes.Add(otherNode);
            }

            return nodes;
        }

        public static List<TNode> GetConnectedNodes<TNode, TLine>(ITopoLineSetRead<TNode, TLine> lineSet, int nodeNo)
            where TNode : ITopoNode
            where TLine : ITopoLine
        {
            List<TNode> nodes = new List<TNode>();
            TNode node = lineSet.GetNode(nodeNo);

            if (node != null)
            {
                // Uses the static GetConnectedLines and applies the same far-end rule, comparing
                // against the fetched node's No.
                foreach (TLine line in GetConnectedLines<TNode, TLine>(lineSet, nodeNo))
                {
                    if (line == null)
                        continue;

                    TNode otherNode;
                    if (line.Start != node.No)
                        otherNode = lineSet.GetNode(line.Start);
                    else
                        otherNode = lineSet.GetNode(line.End);

                    nodes.Add(otherNode);
                }
            }

            return nodes;
        }
    }
}
