using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Terrain
{
    /// <summary>
    /// 高度网格转三角网. heightGrid is indexed [x, z]; the vertexes carry the grid column in X,
    /// the grid row in Z (both whole numbers) and the height in Y.
    /// </summary>
    public interface IGridToToTriangle
    {
        void CreateTriangles(float[,] heightGrid, out Triangle3[] triangles, out Vector3[] vertexes);
    }
}
