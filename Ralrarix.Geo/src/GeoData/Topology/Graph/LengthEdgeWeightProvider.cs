/*
 * Prices a node pair by the length of the line joining it. Any edge that touches a node in the
 * caller-filled ExcludedNodes set costs double.MaxValue instead.
 */
using System;
using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Topology.Graph
{
    public class LengthEdgeWeightProvider<TNode, TLine> : IEdgeWeightProvider
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        private ITopoLineSetRead<TNode, TLine> _topoLineSet;

        /** set nodes cost = infinite */
        public IntHashSet ExcludedNodes = new IntHashSet();

        public LengthEdgeWeightProvider(ITopoLineSetRead<TNode, TLine> topoLineSet)
        {
            _topoLineSet = topoLineSet;
        }

        public double CalcCost(int begin, int end)
        {
            if (ExcludedNodes.Count > 0)
            {
                if (ExcludedNodes.Contains(begin) || ExcludedNodes.Contains(end))
                {
                    return double.MaxValue;
                }
            };

            TLine line = _topoLineSet.GetLineByNode(begin, end);
            if (line != null)
            {
                // Length of the line's point sequence, so the same line gives the same cost in
                // both directions.
                return Math2.CalcLength(line.Points);
            }
            else
            {
                return double.MaxValue;
            }
        }
    }
}
