/*
 * Converts graph edge paths into line results and pulls the lines out of those results, keeping
 * path order in both conversions.
 */
using System.Collections.Generic;

namespace Ralrarix.GeoData.Topology.Graph
{
    public class TopoGraphEdgeResultHelper<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        public List<TLine> ToLines(List<TopoGraphEdgeResult<TNode, TLine>> results)
        {
            List<TLine> ret = new List<TLine>();
            foreach (TopoGraphEdgeResult<TNode, TLine> result in results)
            {
                ret.Add(result.Line);
            }
            return ret;
        }

        public List<TopoGraphEdgeResult<TNode, TLine>> CovertResults(TopoGraph<TNode, TLine> graph, IEnumerable<TopoGraphEdge> edges)
        {
            ITopoLineSetRead<TNode, TLine> lineSet = graph.LineSet;
            List<TopoGraphEdgeResult<TNode, TLine>> ret = new List<TopoGraphEdgeResult<TNode, TLine>>();
            foreach (TopoGraphEdge edge in edges)
            {
                // Each edge is resolved back to its line through the graph's line set, so that set
                // must still hold the lines the graph was built from.
                TLine line = lineSet.GetLineByNode(edge.Source, edge.Target);
                // Edges without a line are skipped, so the result may have fewer entries than the
                // path.
                if (line != null)
                {
                    ret.Add(new TopoGraphEdgeResult<TNode, TLine>(line, edge.Source, edge.Target, graph.EdgeCost(edge)));
                }
            }
            return ret;
        }
    }
}
