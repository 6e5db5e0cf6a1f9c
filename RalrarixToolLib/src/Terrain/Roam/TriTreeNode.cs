/*
 * Binary triangle tree node: children from a split, and neighbors across the base and both legs.
 */
namespace Ralrarix.ToolLib.Terrain.Roam
{
    class TriTreeNode
    {
        public TriTreeNode LeftChild;
        public TriTreeNode RightChild;
        public TriTreeNode BaseNeighbor;
        public TriTreeNode LeftNeighbor;
        public TriTreeNode RightNeighbor;
    }
}
