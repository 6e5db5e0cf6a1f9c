/*
 * Precomputes per-triangle figures for one mesh and uses them to split triangle sets by size. The
 * constructor stores each triangle's centroid and its CalcTriSize value. It merges duplicate
 * vertex positions and, for each merged vertex, keeps the largest size among the triangles
 * touching it. GroupTriangles sorts given triangle numbers into big and small against a threshold,
 * and the two Calc methods aggregate the stored sizes. Triangle numbers passed in must index the
 * mesh the object was built from.
 */
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;

namespace BelviTec
{
    class MeshLod
    {
        float[] _triSizes;  //单个三角形阴影面积
        float[] _linkTriSizes;  //与三角形连接的所有三角型阴影的最大面积
        Vector3[] _triCenters;  //三角形中心点
        VertexMapping _dupVertexMapping;    //标定重复顶点

        public MeshLod(Mesh mesh)
        {
            var vertexes = mesh.Positions;
            var triangles = mesh.Triangles;
            var triCount = triangles.Length;

            _triSizes = new float[triCount];
            _triCenters = new Vector3[triCount];
            // One scratch array is shared by all CalcTriSize calls in the loop.
            Vector3[] means = new Vector3[3];

            for (var i = 0; i < triCount; i++)
            {
                var tri = triangles[i];
                var pp0 = vertexes[tri.V0];
                var pp1 = vertexes[tri.V1];
                var pp2 = vertexes[tri.V2];

                float nx = (pp0.X + pp1.X + pp2.X) / 3;
                float ny = (pp0.Y + pp1.Y + pp2.Y) / 3;
                float nz = (pp0.Z + pp1.Z + pp2.Z) / 3;
                _triCenters[i] = new Vector3(nx, ny, nz);
                _triSizes[i] = CalcTriSize(pp0, pp1, pp2, means);
            }

            // noMapping sends each original vertex index to a merged slot of linkTriSizes, which
            // is sized by the merged vertex count. If triangles of sizes 2 and 5 touch one
            // position through different vertex indices, that slot ends at 5.
            var vertexMapping = MeshLodHelper.PrepareDupVertexMapping(vertexes, 100);
            var dvertexNos = vertexMapping.VertexNos;
            var noMapping = vertexMapping.NoMapping;

            var linkTriSizes = new float[dvertexNos.Count];
            for (var i = 0; i < triCount; i++)
            {
                var tri = triangles[i];
                var ap0 = noMapping[tri.V0];
                var ap1 = noMapping[tri.V1];
                var ap2 = noMapping[tri.V2];
                var linkArea = _triSizes[i];
                linkTriSizes[ap0] = System.Math.Max(linkTriSizes[ap0], linkArea);
                linkTriSizes[ap1] = System.Math.Max(linkTriSizes[ap1], linkArea);
                linkTriSizes[ap2] = System.Math.Max(linkTriSizes[ap2], linkArea);
            }

            _linkTriSizes = linkTriSizes;
            _dupVertexMapping = vertexMapping;
        }

        //计算三角形在2d投影下的阴影面积
        public static float CalcTriSize(Vector3 v0, Vector3 v1, Vector3 v2, Vector3[] areaPoints = null)
        {
            // Takes the square root of MathFHelper.Area over the three points. Above 1, it is
            // scaled by 10 × Y extent ÷ the larger of the X and Z extents, clamped to 1–4: X 0–4,
            // Z 0–2, Y 0–1 gives 2.5, a triangle flat in Y keeps its value, and zero X and Z
            // extents give infinity, clamped to 4. areaPoints is overwritten.
            if (areaPoints == null)
            {
                areaPoints = new Vector3[3];
            }
            areaPoints[0] = v0;
            areaPoints[1] = v1;
            areaPoints[2] = v2;
            var triangleArea = (float)System.Math.Sqrt(MathFHelper.Area(areaPoints));
            if (triangleArea > 1)
            {
                var tribound = MathFHelper.CalcBounds(areaPoints);
                double div = System.Math.Max(tribound.Max.X - tribound.Min.X, tribound.Max.Z - tribound.Min.Z);
                double heightFactor = (tribound.Max.Y - tribound.Min.Y) * 10 / div;
                heightFactor = System.Math.Max(1, System.Math.Min(heightFactor, 4));
                triangleArea *= (float)heightFactor;
            }
            return triangleArea;
        }

        public Vector3 GetTriCenter(int triNo)
        {
            return _triCenters[triNo];
        }

        /// <summary>
        /// A triangle is big when its own size exceeds minDis or when any of its three merged
        /// vertices touches a triangle whose size does; otherwise it is small. Both lists keep the
        /// order of triNos.
        /// </summary>
        public void GroupTriangles(Triangle3[] triangles, int[] triNos, float minDis, out List<int> bigTriNos, out List<int> smallTriNos)
        {
            var noMapping = _dupVertexMapping.NoMapping;
            var triSizes = _triSizes;
            var linkTriSizes = _linkTriSizes;

            bigTriNos = new List<int>();
            smallTriNos = new List<int>();
            for (var i = 0; i < triNos.Length; i++)
            {
                var triNo = triNos[i];
                if (triSizes[triNo] > minDis)
                {
                    bigTriNos.Add(triNo);
                    continue;
                }

                var tri = triangles[triNo];
                var ap0 = noMapping[tri.V0];
                var ap1 = noMapping[tri.V1];
                var ap2 = noMapping[tri.V2];
                var linkArea = System.Math.Max(linkTriSizes[ap0], System.Math.Max(linkTriSizes[ap1], linkTriSizes[ap2]));
                if (linkArea > minDis)
                {
                    bigTriNos.Add(triNo);
                }
                else
                {
                    smallTriNos.Add(triNo);
                }
            }
        }

        /// <summary>
        /// An empty triNos gives float.MinValue.
        /// </summary>
        public float CalcMaxTriSize(int[] triNos)
        {
            var areas = _triSizes;
            float areaMax = float.MinValue;
            for (var i = 0; i < triNos.Length; i++)
            {
                var triNo = triNos[i];
                var area = areas[triNo];
                if (area > areaMax)
                {
                    areaMax = area;
                }
            }
            return areaMax;
        }

        /// <summary>
        /// An empty triNos gives 0.
        /// </summary>
        public float CalcTotalTriSize(int[] triNos)
        {
            var areas = _triSizes;
            var areaTotal = 0F;
            for (var i = 0; i < triNos.Length; i++)
            {
                var triNo = triNos[i];
                areaTotal += areas[triNo];
            }
            return areaTotal;
        }
    }
}
