/*
 * Builds new meshes from the triangles of existing ones in three ways: it picks out a subset of
 * triangles, regroups sub-meshes by material, or merges several meshes into one. Every path goes
 * through AppendOneSubMesh. That method appends a run of triangles to the end of the destination
 * and records the run as one sub-mesh. When remapping is on, a fresh SubMeshVertexMapping copies
 * each source vertex into the destination the first time it is used, along with its normal and
 * texture coordinate where the source has them. The mapping is recreated on every call, so a
 * source vertex used by two appended sub-meshes is copied twice. A newly built mesh gets only the
 * source name, not the materials or bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Collections;

namespace Ralrarix.ToolLib.Mesh
{
    public class MeshCreateHelper
    {
        /// <summary>
        /// 将指定的三角形从网格中提取出来，构建一个新的网格。
        /// </summary>
        /// <param name="srcMeshData"></param>
        /// <param name="subTriNoSet"></param>
        /// <param name="autoMappingVertNo">自动映射顶点的编号，False,有些部分可能多个三角形采用同一个顶点构成，不管采用那个顶点都一样。</param>
        /// <returns></returns>
        public static MeshDataCommon CreateMeshFromSubSetNos(MeshDataCommon srcMeshData, IntHashSet subTriNoSet, bool autoMappingVertNo = true)
        {
            //提取指定的三角形
            DirectIntMapping mapping = new DirectIntMapping(srcMeshData.Triangles.Count, subTriNoSet);
            // The result starts with only the source name; Materials and PackType stay at their
            // defaults until PackMesh sets them afterwards.
            MeshDataCommon result = new MeshDataCommon(srcMeshData.Name);
            //重建SubMesh的定义
            for (int i = 0; i < srcMeshData.SubMeshes.Count; i++)
            {
                var subMesh = srcMeshData.SubMeshes[i];
                List<int> triNos = new List<int>();
                // Only triangles inside a sub-mesh range are examined, so selected numbers that no
                // sub-mesh covers are dropped. Each kept triangle stays with the sub-mesh and
                // material it came from.
                for (int j = subMesh.StartTriIndex, end = subMesh.StartTriIndex + subMesh.TriCount; j < end; j++)
                {
                    // A non-negative mapping entry is what marks triangle j as selected.
                    if (mapping.NosMapping[j] >= 0)
                    {
                        triNos.Add(j);
                    }
                }
                // A sub-mesh with no selected triangles produces nothing in the result, so
                // result.SubMeshes can be shorter than the source's.
                if (triNos.Count > 0)
                {
                    //将这些Tri添加到SubMesh去
                    AppendOneSubMesh(srcMeshData, result, subMesh.MaterialName, triNos, autoMappingVertNo);
                }
            }
            return result;
        }

        /// <summary>
        /// Appends the listed source triangles, in list order, to the end of destMeshData.Triangles
        /// and adds one sub-mesh covering exactly that new run. destMeshData may already hold
        /// triangles and vertices from earlier calls.
        /// </summary>
        public static void AppendOneSubMesh(MeshDataCommon srcMeshData, MeshDataCommon destMeshData,
            string materialName, List<int> triNos, bool autoMappingVertNo)
        {
            // An empty list adds nothing, not even an empty sub-mesh.
            if (triNos.Count <= 0)
            {
                return;
            }
            SubMeshDefine subMesh = new SubMeshDefine(destMeshData, "");
            subMesh.MaterialName = materialName;
            // StartTriIndex is the triangle count before appending; for example, 12 existing
            // triangles plus 5 new ones give a sub-mesh covering 12 to 16.
            subMesh.StartTriIndex = destMeshData.Triangles.Count;
            subMesh.TriCount = triNos.Count;
            destMeshData.SubMeshes.Add(subMesh);
            //将Tri作为SubMesh添加到Result中去
            if (autoMappingVertNo)
            {
                // A new mapping per call means no vertex is shared with sub-meshes appended
                // earlier, so each sub-mesh keeps its own vertex data.
                SubMeshVertexMapping vertMapping = new SubMeshVertexMapping(srcMeshData, destMeshData);
                for (int i = 0; i < triNos.Count; i++)
                {
                    var oldTri = srcMeshData.Triangles[triNos[i]];
                    oldTri.V0 = vertMapping.GetOneMappingIndex(oldTri.V0);
                    oldTri.V1 = vertMapping.GetOneMappingIndex(oldTri.V1);
                    oldTri.V2 = vertMapping.GetOneMappingIndex(oldTri.V2);
                    destMeshData.Triangles.Add(oldTri);
                }
            }
            else
            {
                // Without remapping, triangles keep their source vertex numbers, and no vertex,
                // normal or texture data is added to destMeshData.
                for (int i = 0; i < triNos.Count; i++)
                {
                    var oldTri = srcMeshData.Triangles[triNos[i]];
                    destMeshData.Triangles.Add(oldTri);
                }
            }
        }

        /// <summary>
        /// 基于材质， 重新排序
        /// </summary>
        /// <param name="srcMeshData"></param>
        /// <returns></returns>
        public static MeshDataCommon SortByMaterial(MeshDataCommon srcMeshData)
        {
            // With zero or one sub-mesh the same instance is returned, so callers can't count on
            // getting a new mesh or renumbered vertices.
            if (srcMeshData.SubMeshes.Count <= 1)
            {
                //材质数量少于1个，当然不用排序
                return srcMeshData;
            }
            MeshDataCommon result = new MeshDataCommon(srcMeshData.Name);
            Hashtable<string, List<int>> triNosTable = new Hashtable<string, List<int>>();
            for (int i = 0; i < srcMeshData.SubMeshes.Count; i++)
            {
                //所有的三角形编号，基于材质分类
                SubMeshDefine subMesh = srcMeshData.SubMeshes[i];
                // A null from the table means this material has no list yet. Sub-meshes with the
                // same material name collect into one list; for example, A(start 0, count 10),
                // B(10, 5), A(15, 5) give A: 0..9 and 15..19, B: 10..14.
                List<int> triNos = triNosTable[subMesh.MaterialName];
                if (null == triNos)
                {
                    triNos = new List<int>();
                    triNosTable[subMesh.MaterialName] = triNos;
                }
                for (int j = 0; j < subMesh.TriCount; j++)
                {
                    triNos.Add(subMesh.StartTriIndex + j);
                }
            }
            // Each material becomes one sub-mesh of the result, with vertices renumbered by
            // AppendOneSubMesh; sub-mesh order follows the table's key enumeration.
            foreach (var i in triNosTable.Keys)
            {
                List<int> triNos = triNosTable[i];
                //将这些Tri添加到SubMesh去
                AppendOneSubMesh(srcMeshData, result, i, triNos, true);
            }
            return result;
        }

        /// <summary>
        /// Maps source vertex numbers to destination numbers for one appended sub-mesh, copying a
        /// vertex into the destination the first time it is requested.
        /// </summary>
        class SubMeshVertexMapping
        {
            private int[] _vertIndexMapping;
            private MeshDataCommon _srcMeshData;
            private MeshDataCommon _destMeshData;

            /// <summary>
            /// 创建SubMesh的顶点编号映射，以便提取后，生成的网格里头的顶点编号仍然是0开始往后。
            /// </summary>
            /// <param name="srcMeshData"></param>
            public SubMeshVertexMapping(MeshDataCommon srcMeshData, MeshDataCommon destMeshData)
            {
                _srcMeshData = srcMeshData;
                _destMeshData = destMeshData;
                _vertIndexMapping = new int[srcMeshData.Vertexes.Count];
                for (int i = 0; i < _vertIndexMapping.Length; i++)
                {
                    _vertIndexMapping[i] = -1;//无效映射
                }
            }

            public int GetOneMappingIndex(int oldVertIndex)
            {
                // A source mesh with no vertices maps every request to -1.
                if (_vertIndexMapping.Length == 0)
                {
                    return -1;
                }
                int mappingIndex = 0;
                // A repeated request for the same source vertex returns the stored number, so on
                // an empty destination a triangle (7, 3, 7) maps to (0, 1, 0).
                mappingIndex = _vertIndexMapping[oldVertIndex];
                if (mappingIndex >= 0)
                {
                    //映射成功
                    return mappingIndex;
                }
                //映射失败
                _destMeshData.Vertexes.Add(_srcMeshData.Vertexes[oldVertIndex]);
                // Normals and texture coordinates are copied only when the source list reaches
                // this index.
                if (_srcMeshData.Normals.Count > oldVertIndex)
                {
                    _destMeshData.Normals.Add(_srcMeshData.Normals[oldVertIndex]);
                }
                if (_srcMeshData.TextureCoords.Count > oldVertIndex)
                {
                    _destMeshData.TextureCoords.Add(_srcMeshData.TextureCoords[oldVertIndex]);
                }
                // The new number is the vertex's position at the end of the destination list,
                // which may already hold vertices from other sub-meshes.
                mappingIndex = _destMeshData.Vertexes.Count - 1;
                _vertIndexMapping[oldVertIndex] = mappingIndex;
                return mappingIndex;
            }
        }

        /// <summary>
        /// An empty list gives null, and a single mesh is returned as it is. Otherwise every
        /// sub-mesh of every input is appended in input order, and the result is then regrouped by
        /// material.
        /// </summary>
        public static MeshDataCommon MergeMeshes(List<MeshDataCommon> srcMeshes)
        {
            if (srcMeshes.Count <= 0)
            {
                return null;
            }
            if (srcMeshes.Count == 1)
            {
                return srcMeshes[0];
            }
            // The result takes the first non-empty input name, or "mesh" when none of the inputs
            // has one.
            string meshName = "";
            for (int i = 0; i < srcMeshes.Count; i++)
            {
                MeshDataCommon mesh = srcMeshes[i];
                if (!String.IsNullOrEmpty(mesh.Name))
                {
                    meshName = mesh.Name;
                    break;
                }
            }
            if (String.IsNullOrEmpty(meshName))
            {
                meshName = "mesh";
            }
            MeshDataCommon result = new MeshDataCommon(meshName);
            for (int i = 0; i < srcMeshes.Count; i++)
            {
                MeshDataCommon mesh = srcMeshes[i];
                for (int j = 0; j < mesh.SubMeshes.Count; j++)
                {
                    SubMeshDefine subMesh = mesh.SubMeshes[j];
                    AppendOneSubMesh(mesh, result, subMesh.MaterialName, subMesh.EnumTriNos(), true);
                }
            }
            // SortByMaterial builds a second mesh that merges sub-meshes with equal material
            // across inputs; if there is only one sub-mesh, it returns this mesh unchanged.
            return SortByMaterial(result);
        }
    }
}
