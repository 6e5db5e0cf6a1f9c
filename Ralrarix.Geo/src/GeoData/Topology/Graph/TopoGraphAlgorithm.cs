/*
 * Finds the shortest path between two node numbers in a TopoGraph with QuickGraph's Dijkstra,
 * using TopoGraph.EdgeCost as edge weights. The resulting edge path is turned into
 * TopoGraphEdgeResult entries.
 */
using System.Collections.Generic;
using QuickGraph;
using QuickGraph.Algorithms;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.GeoData.Topology.Graph
{
    public class TopoGraphAlgorithm<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        public List<TopoGraphEdgeResult<TNode, TLine>> ShortestPath(TopoGraph<TNode, TLine> graph, int startNo, int endNo)
        {
            // Searches out from startNo; the returned delegate answers the path query for a
            // target.
            var alg = graph.Graph.ShortestPathsDijkstra(graph.EdgeCost, startNo);
            List<TopoGraphEdgeResult<TNode, TLine>> ret = new List<TopoGraphEdgeResult<TNode, TLine>>();
            IEnumerable<TopoGraphEdge> path;
            if (alg(endNo, out path))
            {
                TopoGraphEdgeResultHelper<TNode, TLine> topoGraphEdgeResultHelper = new TopoGraphEdgeResultHelper<TNode, TLine>();
                return topoGraphEdgeResultHelper.CovertResults(graph, path);
            }
            else
            {
                // An unreachable end node gives an empty list rather than null.
                return ret;
            }
        }
    }
}
