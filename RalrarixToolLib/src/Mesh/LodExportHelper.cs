/*
 * Splits meshes whose vertex count exceeds a limit into smaller meshes and orders the results, and
 * lowers per-vertex weights on overlapping vertices. When no mesh has more than one submesh,
 * PackMeshIfExceedThreshold splits triangle by triangle through PackAndSortMeshes and
 * SplitMeshByVertexCount; otherwise it splits along whole submeshes through PackSubMesh and
 * SplitMeshBySubMesh. Each new chunk is built with mesh.PackMesh from a list of triangle indexes.
 * SetOverlapVertexWeight keeps its overlap lists in static fields tied to the last mesh it saw, so
 * calls for a different mesh rebuild them.
 */
using System;
using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Storage;

using MathUtil = System.Math;
using Ralrarix.Kernel.Helper;
using System.Drawing.Imaging;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.ToolLib.Mesh
{
    /// <summary>
    /// 用来创建lod数据的辅助类
    /// </summary>
    static class LodExportHelper
    {
        //存储顶点对应的临近顶点的index
        public static List<HashSet<int>> VertexAdjacency { set; get; }

        //存储每个顶点重合的顶点页码
        private static List<List<int>> _overlapVertexPageNoList;
        //_overlapVertexPageNoList 所属的mesh
        private static MeshDataCommon _overlapMesh;

        /// <summary>
        /// 将mesh拆分成多个mesh，以达到指定的最大vertext数量
        /// </summary>
        public static List<MeshDataCommon> PackMeshIfExceedThreshold(List<MeshDataCommon> meshes, int maxVertexCount)
        {
            // A single mesh with two or more submeshes sends the whole list down the submesh path;
            // an empty list counts as all single and yields an empty result.
            bool allSingle = true;
            //先检查是不是每个mesh都只有一个sub
            foreach (MeshDataCommon mesh in meshes)
            {
                if (mesh.SubMeshes.Count > 1)
                {
                    allSingle = false;
                    break;
                }
            }
            //如果每个mesh都只有1个或0个submesh，开始拆分
            if (allSingle)
            {
                return PackAndSortMeshes(meshes, maxVertexCount);
            }

            return PackSubMesh(meshes, maxVertexCount);
        }


        /// <summary>
        /// 按顶点页码和三角形数量合并mesh及拆分mesh
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static List<MeshDataCommon> PackAndSortMeshes(List<MeshDataCommon> meshes, int maxVertexCount)
        {
            List<MeshDataCommon> outMeshes = new List<MeshDataCommon>();

            // 用来给triangle排序对应的mesh字典
            Hashtable<int, List<MeshDataCommon>> vertexMap = new Hashtable<int, List<MeshDataCommon>>();

            //先根据顶点数量拆分成小块
            for (int i = 0; i < meshes.Count; i++)
            {
                MeshDataCommon mesh = meshes[i];
                // Meshes within the limit pass through as the same instances; only larger meshes
                // are replaced by their split pieces.
                if (mesh.Vertexes.Count <= maxVertexCount)
                {
                    outMeshes.Add(mesh);
                    continue;
                }

                // 比maxVertexCount大的mesh
                List<MeshDataCommon> subMeshes = SplitMeshByVertexCount(mesh, maxVertexCount);

                //记录以Vertex为key的字典（方便后面按Triangle排序）
                foreach (MeshDataCommon subMesh in subMeshes)
                {
                    List<MeshDataCommon> values = vertexMap[subMesh.Vertexes.Count];
                    if (values == null)
                    {
                        values = new List<MeshDataCommon>();
                        vertexMap[subMesh.Vertexes.Count] = values;
                    }
                    values.Add(subMesh);
                }

                outMeshes.AddRange(subMeshes);
            }

            //按Vertex的大小排序
            outMeshes.Sort(new DsxMeshSerializer.ComparerVertex());

            // 找到一批顶点数量相同的mesh，开始按面片排序（其实这里主要是按originmesh排序了）
            int startIndex = 0;
            // The scan finds runs of equal vertex count in the sorted list. A run is re-sorted
            // with ComparerTriangle when a mesh with a different count is reached and the run
            // holds at least two meshes (i > startIndex + 1). Example: counts [10, 10, 10, 20]
            // give at i = 3 a sort of range 0..2. Within a run, ComparerVertex already ordered by
            // triangle count, so the counts keep their order; List.Sort is not stable, so meshes
            // with equal counts may swap.
            int curVertexCnt = 0;
            for (int i = 0; i < outMeshes.Count; i++)
            {
                MeshDataCommon mesh = outMeshes[i];

                if (mesh.Vertexes.Count != curVertexCnt)
                {
                    if (i > startIndex + 1)
                    {
                        // GetRange copies the run, which is sorted and written back into the same
                        // positions, so the list keeps its length and i stays valid.
                        List<MeshDataCommon> subList = outMeshes.GetRange(startIndex, i - startIndex);

                        // 将mesh按照结果从大到小排序

                        subList.Sort(new DsxMeshSerializer.ComparerTriangle());

                        // 移除旧元素
                        outMeshes.RemoveRange(startIndex, i - startIndex);

                        // 加入新元素
                        outMeshes.InsertRange(startIndex, subList);
                    }
                    startIndex = i;
                    curVertexCnt = mesh.Vertexes.Count;
                }
            }


            return outMeshes;
        }

        /// <summary>
        /// 按指定顶点数量拆分： 当mesh顶点超出指定数量，按单个三角形依次追加到新mesh
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="maxVertexCount"></param>
        /// <returns></returns>
        private static List<MeshDataCommon> SplitMeshByVertexCount(MeshDataCommon mesh, int maxVertexCount)
        {
            // Walks the triangles in index order, growing curTriIndexes and asking the mesh how
            // many vertex page numbers they use; once the count passes maxVertexCount, the list is
            // packed into a new mesh and a fresh list begins. The two branches differ in where the
            // triangle that crossed the limit goes.
            List<MeshDataCommon> outMeshes = new List<MeshDataCommon>();
            //一开始保存triIndex
            List<int> curTriIndexes = new List<int>();
            int packType = mesh.PackType; //暂时不管packtype是不是正确

            for (int i = 0; i < mesh.Triangles.Count; i++)
            {
                curTriIndexes.Add(i);

                // 遇到从第一个开始拆的，一直到某个三角形超出界限的时候切换成新区
                if (packType == 0)
                {
                    // With PackType 0, the triangle that pushes the count over the limit stays in
                    // the chunk being closed, so a chunk can hold more than maxVertexCount page
                    // numbers. Example with limit 3: triangles using pages {0,1,2} then {2,3,4}
                    // reach a count of 5 at the second triangle, and both are packed together.
                    List<int> vertexIndexes = mesh.GetVertexPageNosInTrianglesByWeb(curTriIndexes);
                    if (vertexIndexes.Count <= maxVertexCount)
                        continue;

                }
                //否则从大往小拆，若发现超界限，则将之前存放的新都并入之前区
                else
                {
                    List<int> vertexIndexes = mesh.GetVertexPageNosInTrianglesByWeb(curTriIndexes);
                    if (vertexIndexes.Count > maxVertexCount)
                    {
                        // The crossing triangle is removed here and i is stepped back, so the
                        // loop's i++ adds it again as the first triangle of the next chunk. A lone
                        // triangle that exceeds the limit by itself cannot be removed and is
                        // packed alone, which also keeps the loop from repeating it forever.
                        if(curTriIndexes.Count > 1)
                        {
                            curTriIndexes.RemoveAt(curTriIndexes.Count - 1);
                            i--; // 该三角形留给新块
                        }
                    }
                    else // 个数没超，一直加
                    {
                        continue;
                    }
                }

                MeshDataCommon subMesh = mesh.PackMesh(curTriIndexes);

                outMeshes.Add(subMesh);

                // 顶点包装完成，换下一个页，从下一个三角形开始包装，不重复
                curTriIndexes = new List<int>();

            }
            // Triangles left after the last split form the final chunk; a mesh with no triangles
            // gives an empty list.
            if (curTriIndexes.Count > 0)
            {
                MeshDataCommon subMesh = mesh.PackMesh(curTriIndexes);

                outMeshes.Add(subMesh);
            }

            return outMeshes;
        }


        /// <summary>
        /// Same pass-through rule as PackAndSortMeshes but without sorting: meshes within the limit
        /// are kept, larger ones are replaced by their submesh-aligned pieces, and input order is
        /// preserved.
        /// </summary>
        private static List<MeshDataCommon> PackSubMesh(List<MeshDataCommon> meshes, int maxVertexCount)
        {
            List<MeshDataCommon> outMeshes = new List<MeshDataCommon>();

            foreach (MeshDataCommon mesh in meshes)
            {
                if (mesh.Vertexes.Count <= maxVertexCount)
                {
                    outMeshes.Add(mesh);
                    continue;
                }

                List<MeshDataCommon> subMeshes = SplitMeshBySubMesh(mesh, maxVertexCount);

                outMeshes.AddRange(subMeshes);
            }

            return outMeshes;
        }

        private static List<MeshDataCommon> SplitMeshBySubMesh(MeshDataCommon mesh, int maxVertexCount)
        {
            List<MeshDataCommon> outMeshes = new List<MeshDataCommon>();
            List<int> curTriIndexes = new List<int>();
            int packType = mesh.PackType; //暂时不管packtype是不是正确

            for (int i = 0; i < mesh.SubMeshes.Count; i++)
            {
                // Adds one whole submesh at a time and counts page numbers with
                // GetVertexPageNosInTriangles, so a submesh is never divided between chunks.
                curTriIndexes.AddRange(mesh.SubMeshes[i].GetTriIndexList());

                List<int> vertexIndexes = mesh.GetVertexPageNosInTriangles(curTriIndexes);
                if (vertexIndexes.Count <= maxVertexCount)
                    continue;

                //否则切除掉当前这一块到新区
                curTriIndexes.RemoveRange(curTriIndexes.Count - mesh.SubMeshes[i].TriCount, mesh.SubMeshes[i].TriCount);
                // The overflowing submesh's triangles were the last ones added, so RemoveRange
                // drops exactly them, provided GetTriIndexList returns TriCount indexes; the
                // remainder is packed and the overflowing submesh starts the next chunk. Example,
                // limit 100: submeshes using 60, 30 and 50 pages with none shared give chunks
                // {0,1} and {2}. A first submesh that exceeds the limit by itself leaves nothing
                // to pack here and becomes a chunk alone.
                if (curTriIndexes.Count > 0)
                {
                    MeshDataCommon subMesh = mesh.PackMesh(curTriIndexes);

                    outMeshes.Add(subMesh);
                }
                //再将当前区添加进来
                curTriIndexes = mesh.SubMeshes[i].GetTriIndexList();

            }
            if (curTriIndexes.Count > 0)
            {
                MeshDataCommon subMesh = mesh.PackMesh(curTriIndexes);

                outMeshes.Add(subMesh);
            }

            return outMeshes;
        }

        /// <summary>
        /// The overlap list is cached statically for the last mesh seen and rebuilt for another
        /// mesh. In each list, only the first vertex whose weight is not NaN is considered, and its
        /// weight can only be lowered.
        /// </summary>
        public static void SetOverlapVertexWeight(MeshDataCommon mesh,double weight)
        {
            // Because the cache lives in static fields, calls that alternate between two meshes
            // rebuild the lists on every switch.
            if(_overlapVertexPageNoList == null || _overlapMesh != mesh)
            {
                _overlapVertexPageNoList = mesh.PrepareHelperForGenOverlapVertex();
                _overlapMesh = mesh;
            }

            for (int i = 0; i < _overlapVertexPageNoList.Count; i++)
            {
                List<int> pageNoList = _overlapVertexPageNoList[i];
                if (pageNoList == null)
                    continue;

                for (int j = 0; j < pageNoList.Count; j++)
                {
                    // Example: list [a, b, c] with weights NaN, 0.8, 0.3 and weight 0.5: a is
                    // skipped as NaN, b drops to 0.5, and the break leaves c untouched. Had b been
                    // 0.2, it would stay 0.2 and c would still be untouched.
                    int vertex = pageNoList[j];

                    //如果顶点是浮沉则不考虑至入堆栈
                    if (double.IsNaN(mesh.WeightArray[vertex]))
                        continue;

                    if(mesh.WeightArray[vertex] > weight)
                    {
                        mesh.WeightArray[vertex] = weight;
                    }
                    break;
                }

            }
        }
       
    }
}
