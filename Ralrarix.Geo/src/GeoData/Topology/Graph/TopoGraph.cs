/*
 * Pairs a QuickGraph adjacency graph of node numbers with a table of edge costs, so a line set can
 * be searched with graph algorithms. Edges and costs enter only through AddEdgeWithCost, which
 * asks the IEdgeWeightProvider once per edge. EdgeCost then serves those stored values, for
 * example as the Dijkstra cost function in TopoGraphAlgorithm.
 */
using QuickGraph;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.Topology.Graph
{
    public class TopoGraph<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        private ITopoLineSetRead<TNode, TLine> _lineSet;
        private AdjacencyGraph<int, TopoGraphEdge> _graph = new AdjacencyGraph<int, TopoGraphEdge>();
        /// <summary>
        /// Keyed by a directed id pair, so the cost of begin to end is stored apart from end to
        /// begin.
        /// </summary>
        private Hashtable<Int64Handle, double> _hashCosts = new Hashtable<Int64Handle, double>();

        public TopoGraph(ITopoLineSetRead<TNode, TLine> lineSet)
        {
            _lineSet = lineSet;
        }

        public ITopoLineSetRead<TNode, TLine> LineSet { get { return _lineSet; } }
        public AdjacencyGraph<int, TopoGraphEdge> Graph { get { return _graph; } }

        public double EdgeCost(TopoGraphEdge roadEdge)
        {
            Int64Handle handle = IdPairHelper.FormDirectedIdPair((uint)roadEdge.Source, (uint)roadEdge.Target);
            if (_hashCosts.ContainsKey(handle))
            {
                return _hashCosts[handle];
            }
            else
            {
                // A pair never added through AddEdgeWithCost counts as unusable.
                return double.MaxValue;
            }
        }

        public void AddEdgeWithCost(int begin, int end, IEdgeWeightProvider weightProvider)
        {
            _graph.AddVerticesAndEdge(new TopoGraphEdge(begin, end));
            _hashCosts[IdPairHelper.FormDirectedIdPair((uint)begin, (uint)end)] = weightProvider.CalcCost(begin, end);
        }
    }
}
