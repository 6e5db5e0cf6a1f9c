/*
 * Pairs a triangle id with a double weight.
 */
namespace Ralrarix.ToolLib.Mesh
{
    struct TriangleInfo
    {
        public double Weight;
        public int Id;
    }
}
