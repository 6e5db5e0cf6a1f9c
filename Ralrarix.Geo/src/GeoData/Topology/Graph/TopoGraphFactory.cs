/*
 * Builds a TopoGraph from a line set. For each line it adds an edge in each direction between the
 * line's Start and End nodes, and prices each edge with the given IEdgeWeightProvider.
 */
using System.Collections.Generic;
using QuickGraph;

namespace Ralrarix.GeoData.Topology.Graph
{
    public class TopoGraphFactory<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        public TopoGraph<TNode, TLine> CreateGraph(ITopoLineSetRead<TNode, TLine> lineSet)
        {
            // Uses every line in the set, each priced at a constant 1.0.
            return CreateGraphAdvance(lineSet, lineSet.EnumLines(), new ConstEdgeWeightProvider<TNode, TLine>(lineSet));
        }

        public TopoGraph<TNode, TLine> CreateGraphAdvance(ITopoLineSetRead<TNode,TLine> lineSet, List<TLine> lines, 
            IEdgeWeightProvider weightProvider)
        {
            TopoGraph<TNode, TLine> graph = new TopoGraph<TNode, TLine>(lineSet);
            foreach (TLine line in lines)
            {
                graph.AddEdgeWithCost(line.Start, line.End, weightProvider);
                // The reverse direction is priced by its own call, so a provider may give it a
                // different cost.
                graph.AddEdgeWithCost(line.End, line.Start, weightProvider);
            }
            return graph;
        }
    }
}
