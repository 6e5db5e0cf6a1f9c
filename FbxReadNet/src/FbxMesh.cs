/*
 * Turns one native mesh node into unindexed triangle arrays split into per-material vertex ranges.
 * The constructor reads normal and UV presence and the materials first, because ReadVertexData and
 * ToTriangles depend on HasNormal, HasUv and MaterialCount. ReadVertexData pulls all polygon data
 * in one native call and lets ToTriangles fill Positions, Normals and Uvs. It then groups the
 * per-polygon material indices into FbxSubMesh runs. ScaleVertexToMeter runs last, since it
 * rescales the positions ToTriangles produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FbxReadNet
{
    /// <summary>
    /// One run of consecutive vertices sharing a material; start and count are vertex positions in
    /// Positions, three per triangle.
    /// </summary>
    public class FbxSubMesh
    {
        // 材质序号
        public readonly int MaterialIndex;
        // 三角面索引的起始序列
        public readonly int IndiceStart;
        public readonly int IndiceCount;

        public FbxSubMesh(int materialIndex, int indiceStart, int indiceCount)
        {
            MaterialIndex = materialIndex;
            IndiceStart = indiceStart;
            IndiceCount = indiceCount;
        }
    }

    public class FbxMesh : FbxNodeBase
    {
        public readonly bool HasNormal;
        public readonly bool HasUv;
        public readonly int MaterialCount;
        /// <summary>
        /// Stays null when the mesh reports no materials.
        /// </summary>
        public readonly FbxMaterial[] Materials;
        /// <summary>
        /// Null when the mesh has no polygons.
        /// </summary>
        public readonly FbxSubMesh[] SubMeshes;

        unsafe private void* _pMesh;

        unsafe public FbxMesh(FbxScene scene, void* pNode)
            : base(scene, pNode)
        {
            // The node's attribute pointer serves as the mesh handle for every later native mesh
            // call.
            _pMesh = FbxReadApi.Node_GetAttribute(pNode);
            HasNormal = (FbxReadApi.Mesh_GetNormalCount(_pMesh) > 0);
            HasUv = (FbxReadApi.Mesh_GetUvCount(_pMesh) > 0);
            MaterialCount = FbxReadApi.Mesh_GetMaterialCount(_pMesh);
            if (MaterialCount > 0)
            {
                Materials = new FbxMaterial[MaterialCount];
                for (int i = 0; i < MaterialCount; i++)
                {
                    Materials[i] = new FbxMaterial(FbxReadApi.Mesh_GetMaterial(_pMesh, i));
                }
            }
            SubMeshes = ReadVertexData();

            ScaleVertexToMeter();
        }

        /// <summary>
        /// Three entries per triangle, filled by ToTriangles; null when the mesh has no polygons.
        /// </summary>
        public FbxVector3[] _positions;
        unsafe public FbxVector3[] Positions { get { return _positions; } }

        public FbxVector3[] _normals;
        unsafe public FbxVector3[] Normals { get { return _normals; } }

        public FbxVector2[] _uvs;
        unsafe public FbxVector2[] Uvs { get { return _uvs; } }

        /// <summary>
        /// 读取顶点数据
        /// </summary>
        unsafe private FbxSubMesh[] ReadVertexData()
        {
            int polygonCount = FbxReadApi.Mesh_GetPolygonCount(_pMesh);
            // With no polygons the vertex arrays and SubMeshes all stay null.
            if (polygonCount <= 0) return null;
            int polygonTotal = FbxReadApi.Mesh_GetVertexTotal(_pMesh);
            int[] polySize = new int[polygonCount];
            // Each polygon vertex takes 3 doubles for position and normal and 2 for UV. The
            // checked multiply throws OverflowException rather than allocating a wrapped size.
            double[] position = new double[checked(polygonTotal * 3)];
            double[] normal = new double[checked(polygonTotal * 3)];
            double[] uv = new double[checked(polygonTotal * 2)];

            fixed (int* poly = polySize)
            fixed (double* pos = position)
            fixed (double* normi = normal)
            fixed (double* uvi = uv)
                FbxReadApi.Mesh_ReadAllVertex(
                    _pMesh, poly, pos, normi, uvi
                );

            // 转化为3角面
            ToTriangles(polySize, position, normal, uv);

            List<FbxSubMesh> subMeshes = new List<FbxSubMesh>();
            if (MaterialCount > 1)
            {
                int[] polygonMaterialSegments = new int[polygonCount];
                fixed (int* pb = polygonMaterialSegments)
                {
                    // One material index per polygon, with the array length given as the limit.
                    FbxReadApi.Mesh_ReadMaterialMapping(_pMesh, pb, polygonMaterialSegments.Length);
                }

                // Consecutive polygons with equal material form one run. For example, mapping
                // [0,0,1,1,1,0] yields (0,0,6), (1,6,9) and (0,15,3), so a material can own
                // several sub meshes.
                int oldMaterial = polygonMaterialSegments[0];
                int start = 0;
                int count = 0;
                // 观察各个面的材质序号，找到结点，得到子面。
                // 一般来说，每个面都占用3个顶点
                for (int i = 0; i < polygonCount; i++)
                {
                    int materialIndex = polygonMaterialSegments[i];
                    if (materialIndex != oldMaterial)
                    {
                        // 新的面开始了
                        subMeshes.Add(new FbxSubMesh(oldMaterial, start * 3, count * 3));

                        oldMaterial = materialIndex;
                        start += count;
                        count = 1;
                    }
                    else
                    {
                        count++;
                    }
                }
                subMeshes.Add(new FbxSubMesh(oldMaterial, start * 3, count * 3));
            }
            else if (MaterialCount <= 1)
            {
                // One sub mesh covers every vertex. It uses material 0 even when MaterialCount is
                // 0 and Materials is null.
                subMeshes.Add(new FbxSubMesh(0, 0, position.Length / 3));
            }

            return subMeshes.ToArray();
        }

        /// <summary>
        /// 将顶点转化成与米制度量单位相符的尺度
        /// </summary>
        private void ScaleVertexToMeter()
        {
            if (Positions == null) return;
            // Divides by 100, so a ScaleFactor of 1 turns a position of 250 into 2.5, and a factor
            // of 100 leaves positions unchanged.
            float factor = (float)(_scene.ScaleFactor / 100);
            for (int i = 0; i < Positions.Length; i++)
            {
                // FbxVector3 is a struct, so the element is copied, changed and written back.
                FbxVector3 v = Positions[i];
                v.X *= factor;
                v.Y *= factor;
                v.Z *= factor;
                Positions[i] = v;
            }
        }

        /// <summary>
        /// 把顶点转化为每个面都是三角面的三角格网模型
        /// </summary>
        private void ToTriangles(int[] polygonSizes, double[] positionDoubles, double[] normalDoubles, double[] uvDoubles)
        {
            int len = polygonSizes.Length;

            bool hasNorm = HasNormal;
            bool hasUv = HasUv;

            List<FbxVector3> positions = new List<FbxVector3>();
            List<FbxVector3> normals = new List<FbxVector3>();
            List<FbxVector2> uvs = new List<FbxVector2>();

            int indexVertex = 0;
            int indexUv = 0;
            for (int i = 0; i < len; i++)
            {
                // 读取数据的下标一定是指向各个面共享顶点的第一个顶点下标，所以
                // 这个下标用后不能变
                int ownerSize = polygonSizes[i];
                // Any polygon that is not a triangle throws, aborting construction of the whole
                // mesh.
                if (ownerSize != 3) throw new Exception("数据错误！转出Fbx时必须选择生成三角面");

                int vIndex3 = indexVertex;
                int uvindex2 = indexUv;
                int jIndex3 = vIndex3;
                int jIndex2 = uvindex2;
                for (int k = 0; k < 3; k++)
                {
                    // Normals share the position index because both use 3 doubles per vertex.
                    positions.Add(new FbxVector3((float)positionDoubles[jIndex3], (float)positionDoubles[jIndex3 + 1], (float)positionDoubles[jIndex3 + 2]));
                    if (hasNorm)
                        normals.Add(new FbxVector3((float)normalDoubles[jIndex3], (float)normalDoubles[jIndex3 + 1], (float)normalDoubles[jIndex3 + 2]));
                    if (hasUv)
                        uvs.Add(new FbxVector2((float)uvDoubles[jIndex2], (float)uvDoubles[jIndex2 + 1]));
                    jIndex3 += 3;
                    jIndex2 += 2;
                }

                // With size 3, the next polygon starts 9 doubles later for positions and 6 for
                // UVs. Triangle 1 reads position doubles 9 to 17.
                indexVertex = vIndex3 + 3;
                indexUv = uvindex2 + 2;

                indexVertex += 3 * (ownerSize - 1);
                indexUv += 2 * (ownerSize - 1);
            }

            // 返回量
            _positions = positions.ToArray();
            // Normals and UVs are only assigned when present and otherwise stay null.
            if (hasNorm) _normals = normals.ToArray();
            if (hasUv) _uvs = uvs.ToArray();
        }
    }
}
