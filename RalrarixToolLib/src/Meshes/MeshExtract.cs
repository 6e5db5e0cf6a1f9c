/*
 * Cuts a new mesh of type T out of an existing one, keeping only the listed triangles.
 * PrepareVertexMapping collects the vertices those triangles use and gives each one a new compact
 * number in first-use order. CreateFromTrisNos then copies the positions, and the normals and UVs
 * where the source has them. It also renumbers the triangle indices through the mapping and
 * recomputes the centre and radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Meshes
{
    /// <summary>
    /// 网格数据提取器
    /// </summary>
    public class MeshExtract<T> where T : Mesh, new()
    {
        /// <summary>
        /// 根据三角形号集合创建子网格
        /// </summary>
        public static T CreateSubMesh(T mesh,List<int> subTriNos)
        {
            // An empty list gives null rather than an empty mesh.
            if(subTriNos.Count<=0)
                return null;

            Dictionary<int, int> noMapping;
            List<int> vertexNos;
            PrepareVertexMapping(mesh.Triangles, subTriNos, out noMapping, out vertexNos);
            return CreateFromTrisNos(mesh, subTriNos, noMapping, vertexNos);
        }

        /// <summary>
        /// 准备顶点映射
        /// </summary>
        /// <param name="noMapping">顶点号映射</param>
        /// <param name="vertexNos">原顶点号</param>
        private static void PrepareVertexMapping(Triangle3[] tris, List<int> triNos, out Dictionary<int, int> noMapping, out List<int> vertexNos)
        {
            noMapping = new Dictionary<int, int>(10007);

            vertexNos = new List<int>();

            // Example: triangle 2 = (10, 11, 12) and triangle 4 = (12, 11, 20) map 10, 11, 12, 20
            // to 0, 1, 2, 3, and vertexNos lists the old numbers in that order. A triangle number
            // listed twice adds no new vertices.
            for (int i = 0; i < triNos.Count; i++)
            {
                Triangle3 t = tris[triNos[i]];
                int v0 = t.V0;
                int v1 = t.V1;
                int v2 = t.V2;

                if (!noMapping.ContainsKey(v0))
                {
                    noMapping.Add(v0, vertexNos.Count);
                    vertexNos.Add(v0);
                }
                if (!noMapping.ContainsKey(v1))
                {
                    noMapping.Add(v1, vertexNos.Count);
                    vertexNos.Add(v1);
                }
                if (!noMapping.ContainsKey(v2))
                {
                    noMapping.Add(v2, vertexNos.Count);
                    vertexNos.Add(v2);
                }
            }
        }

        /// <summary>
        /// 根据三角形号集合创建子网格
        /// </summary>
        private static T CreateFromTrisNos(T mesh, List<int> triNos, Dictionary<int, int> noMapping, List<int> vertexNos)
        {

            Triangle3[] meshTris = mesh.Triangles;

            int nVertex = vertexNos.Count;
            Vector3[] positions = new Vector3[nVertex];
            Vector3[] normals = new Vector3[nVertex];
            Vector2[] uvs = new Vector2[nVertex];

            Vector3[] meshPositions = mesh.Positions;
            Vector3[] meshNormals = mesh.Normals;
            Vector2[] meshUvs = mesh.Uvs;

            // Normals and UVs are copied only when the source has a non-empty array; otherwise the
            // arrays built here are not used.
            bool hasNormal = meshNormals != null && meshNormals.Length > 0;
            bool hasUv = meshUvs != null && meshUvs.Length > 0;
            int j;
            for (j = 0; j < nVertex; j++)
            {
                int i = vertexNos[j];
                positions[j] = meshPositions[i];
                if (hasNormal)
                {
                    normals[j] = meshNormals[i];
                }
                if (hasUv)
                {
                    uvs[j] = meshUvs[i];
                }
            }

            int n = triNos.Count;
            Triangle3[] newTris = new Triangle3[n];
            // Triangles keep the order of triNos, and each index is replaced by its new number
            // from the mapping.
            for (int k=0; k < n; k++)
            {
               Triangle3 t= meshTris[triNos[k]];
               t.V0 = noMapping[t.V0];
               t.V1 = noMapping[t.V1];
               t.V2 = noMapping[t.V2];
               newTris[k] = t;
            }
            // The new mesh starts as a shallow copy of the source. Positions and triangles are
            // always replaced; normals and UVs are replaced only when the source has them.
            var newMesh = Mesh.CreateFromShallowCopy<T>(mesh);
            newMesh.Positions = positions;
            newMesh.Triangles = newTris;
            if (hasNormal)
                newMesh.Normals = normals;
            if (hasUv)
                newMesh.Uvs = uvs;

            // The centre and radius come from the bounds of the new positions only.
            Box bb = MathFHelper.CalcBounds(positions);
            newMesh.Center = bb.Center;
            newMesh.Radius = bb.Radius;
            return newMesh;
        }

 
    }
}
