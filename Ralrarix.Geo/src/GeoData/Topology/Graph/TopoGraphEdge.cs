/*
 * A directed edge between two node numbers, the edge type of TopoGraph.
 */
using QuickGraph;

namespace Ralrarix.GeoData.Topology.Graph
{
    public class TopoGraphEdge : Edge<int>
    {
        public TopoGraphEdge(int begin, int end) : base(begin, end) { }
    }
}
