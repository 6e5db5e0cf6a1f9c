/*
 * One step of a found path: the line walked, and its cost. Start and End follow the direction
 * walked, which may be the reverse of the line's own Start and End.
 */
namespace Ralrarix.GeoData.Topology.Graph
{
    public class TopoGraphEdgeResult<TNode, TLine>
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        public readonly TLine Line;
        public readonly int Start;
        public readonly int End;
        public double Weight;

        public TopoGraphEdgeResult(TLine line, int start, int end, double weight)
        {
            this.Line = line;
            this.Start = start;
            this.End = end;
            this.Weight = weight;
        }
    }
}
