using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Terrain
{
    /// <summary>
    /// 高度网格转三角网的基类：子类在 CommitCreate 中用 AddTriangle 以网格坐标给出三角形，
    /// 基类负责共享顶点并生成结果数组。
    /// The grid must be square, (patchSize + 1) samples per side.
    /// </summary>
    public abstract class TriConvertBase : IGridToToTriangle
    {
        /// <summary>
        /// 网格的边长(格数) = 每边采样数 - 1
        /// </summary>
        protected int _patchSize;

        private float[,] _heightGrid;
        private List<Vector3> _vertexes;
        private List<Triangle3> _triangles;
        /// <summary>
        /// Vertex number per grid sample, row-major (z * (patchSize + 1) + x); -1 = not yet used.
        /// </summary>
        private int[] _vertexNos;

        public void CreateTriangles(float[,] heightGrid, out Triangle3[] triangles, out Vector3[] vertexes)
        {
            _heightGrid = heightGrid;
            _patchSize = heightGrid.GetLength(0) - 1;
            Reset();
            CommitCreate();
            triangles = _triangles.ToArray();
            vertexes = _vertexes.ToArray();
        }

        protected float GetHeight(int x, int z)
        {
            return _heightGrid[x, z];
        }

        /// <summary>
        /// 添加一个三角形(网格坐标)：直角三角形的斜边两端 left/right 与直角顶点 apex.
        /// It is stored as (left, apex, right), the winding of the tile meshes read from OSGB:
        /// Cross(V1 - V0, V2 - V0) points up (+Y) for a triangle seen from above.
        /// </summary>
        protected void AddTriangle(int leftX, int leftZ, int rightX, int rightZ, int apexX, int apexZ)
        {
            Triangle3 tri = new Triangle3();
            tri.V0 = GetVertexNo(leftX, leftZ);
            tri.V1 = GetVertexNo(apexX, apexZ);
            tri.V2 = GetVertexNo(rightX, rightZ);
            _triangles.Add(tri);
        }

        private int GetVertexNo(int x, int z)
        {
            int key = z * (_patchSize + 1) + x;
            int no = _vertexNos[key];
            if (no < 0)
            {
                no = _vertexes.Count;
                _vertexes.Add(new Vector3(x, GetHeight(x, z), z));
                _vertexNos[key] = no;
            }
            return no;
        }

        /// <summary>
        /// 清除上一次的结果；子类重载时须调用 base.Reset()
        /// </summary>
        protected virtual void Reset()
        {
            _vertexes = new List<Vector3>();
            _triangles = new List<Triangle3>();
            int sampleCount = (_patchSize + 1) * (_patchSize + 1);
            _vertexNos = new int[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                _vertexNos[i] = -1;
            }
        }

        /// <summary>
        /// 生成三角形(调用 AddTriangle)
        /// </summary>
        protected abstract bool CommitCreate();
    }
}
