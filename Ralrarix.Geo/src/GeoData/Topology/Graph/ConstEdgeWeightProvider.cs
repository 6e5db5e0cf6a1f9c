/*
 * Prices graph edges without looking at geometry: any node pair the line set resolves to a line
 * costs the fixed weight given at construction. The default weight is 1.0, so a shortest path
 * counts lines.
 */
namespace Ralrarix.GeoData.Topology.Graph
{
    public class ConstEdgeWeightProvider<TNode, TLine> : IEdgeWeightProvider
        where TNode : ITopoNode
        where TLine : ITopoLine
    {
        private ITopoLineSetRead<TNode, TLine> _topoLineSet;
        private double _weight;

        public ConstEdgeWeightProvider(ITopoLineSetRead<TNode, TLine> topoLineSet, double weight = 1.0)
        {
            _topoLineSet = topoLineSet;
            _weight = weight;
        }

        public double CalcCost(int begin, int end)
        {
            if (_topoLineSet.GetLineByNode(begin, end) != null)
            {
                return _weight;
            }
            else
            {
                // No line joins the pair, so the edge is priced as unusable.
                return double.MaxValue;
            }
        }
    }
}
