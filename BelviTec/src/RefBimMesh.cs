/*
 * Wraps a BimMesh together with a chosen subset of its triangle numbers, and computes bounds,
 * radius, triangle count and sizes once at construction. Static helpers split lists of such
 * references by a box, using triangle centers, and turn them back into standalone meshes or sets
 * of numbers. Sub-references created here point to the same source BimMesh as the reference they
 * came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;
namespace BelviTec
{
    /// <summary>
    /// bim网格的引用
    /// 再次包装bim网格,使得其具有依赖于场景的特性
    /// </summary>
    class RefBimMesh : IMeshInfo, IBounds
    {
        /// <summary>
        /// 编号
        /// </summary>
        public readonly int No;
        /// <summary>
        /// 材质编号
        /// </summary>
        public readonly int MaterialNo;
        /// <summary>
        /// 半径
        /// </summary>
        public readonly double Radius;
        /// <summary>
        /// 三角形数量
        /// </summary>
        public int TriCount
        {
            get { return _triCount; }
        }
        /// <summary>
        /// 总三角形大小
        /// </summary>
        public float TotalTriSize
        {
            get { return _totalTriSize; }
        }
        /// <summary>
        /// 包围盒
        /// </summary>
        public Box Bounds
        {
            get { return _bounds; }
        }
        /// <summary>
        /// 三角形数量
        /// </summary>
        int _triCount;
        /// <summary>
        /// 总三角形大小
        /// </summary>
        float _totalTriSize;
        /// <summary>
        /// 包围盒
        /// </summary>
        Box _bounds;
        /// <summary>
        /// bim网格
        /// </summary>
        readonly BimMesh _bimMesh;
        /// <summary>
        /// 三角形编号数组
        /// </summary>
        readonly int[] _triNos;
        /// <summary>
        /// 单个三角形的网格大小
        /// </summary>
        float _maxTriSize;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="triNos"></param>
        public RefBimMesh(BimMesh mesh, List<int> triNos)
        {
            No = mesh.No;
            MaterialNo = mesh.MaterialNo;
            _bimMesh = mesh;
            // ToArray copies the list, so later edits to triNos do not change this reference.
            _triNos = triNos.ToArray();
            // Bounds, radius, counts and sizes come only from the listed triangles and are
            // computed once here; nothing updates them afterwards.
            _bounds = Mesh.CalcBoundsFromTriNos(mesh, _triNos);
            Radius = _bounds.Radius;
            _triCount = _triNos.Length;
            _maxTriSize = mesh.MeshLod.CalcMaxTriSize(_triNos);
            _totalTriSize = mesh.MeshLod.CalcTotalTriSize(_triNos);
        }
        
        /// <summary>
        /// 依据三角形编号组构造mesh
        /// </summary>
        /// <param name="srcRefMesh"></param>
        /// <param name="triNos"></param>
        /// <returns></returns>
        public static RefBimMesh CreateFromSubTriNos(RefBimMesh srcRefMesh, List<int> triNos)
        {
            // An empty list yields null instead of an empty reference; SplitOneMesh and
            // ClipAndSplitMesh check for that null.
            if (triNos.Count <= 0) return null;
            // The new reference uses the same source BimMesh as srcRefMesh, with only the given
            // triangle numbers.
            return new RefBimMesh(srcRefMesh._bimMesh, triNos);
        }
        /// <summary>
        /// 单个三角形的最大大小,近似为最大边长
        /// </summary>
        public float MaxTriSize
        {
            get { return _maxTriSize; }
        }
        /// <summary>
        /// 计算网格组的三角形总数
        /// </summary>
        /// <param name="refMeshes"></param>
        /// <returns></returns>
        public static int CalcTotalTriCount(List<RefBimMesh> refMeshes)
        {
            // An empty list gives 0.
            int totalCount = 0;
            for (int i = 0; i < refMeshes.Count; i++)
            {
                totalCount += refMeshes[i].TriCount;
            }
            return totalCount;
        }
        /// <summary>
        /// 计算网格组中单个三角形的最大大小
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static float CalcMaxTriSize(List<RefBimMesh> meshes)
        {
            // Starts at 0, so an empty list gives 0.
            float maxSize = 0;
            for (int i = 0; i < meshes.Count; i++)
            {
                float curSize = meshes[i].MaxTriSize;
                if (curSize > maxSize)
                {
                    maxSize = curSize;
                }
            }
            return maxSize;
        }
        /// <summary>
        /// 大于给定值的三角形分为一组,小于给定值的再聚类为一组,得到两个三角形组
        /// </summary>
        /// <param name="minDis"></param>
        /// <param name="bigTriNos"></param>
        /// <param name="smallTriNos"></param>
        public void GroupTriangles
            (float minDis, out List<int> bigTriNos, out List<int> smallTriNos)
        {
            // The grouping is done by the source mesh's MeshLod over this reference's triangle
            // numbers only.
            _bimMesh.MeshLod.GroupTriangles(_bimMesh.Triangles, _triNos, minDis, out bigTriNos,out smallTriNos);
        }
        
        /// <summary>
        /// 切分指定范围内的mesh,包括在内的为一组,超出的为一组
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="bounds"></param>
        /// <param name="containedMeshes"></param>
        /// <param name="remainMeshes"></param>
        public static void ClipAndSplitMesh(List<RefBimMesh> srcMeshes, Box clipBounds, 
            out List<RefBimMesh> containedMeshes, out List<RefBimMesh> remainMeshes)
        {
            containedMeshes = new List<RefBimMesh>();
            remainMeshes = new List<RefBimMesh>();
            for (int i = 0; i < srcMeshes.Count; i++)
            {
                var curMesh = srcMeshes[i];
                // Meshes without triangles appear in neither output.
                if (curMesh.TriCount <= 0) continue;
                // A mesh whose whole bounds lie in the box is kept as it is, without testing its
                // triangles.
                if (clipBounds.Contains(curMesh.Bounds))
                {
                    containedMeshes.Add(curMesh);
                    continue;
                }
                RefBimMesh ssMesh, remainMesh;
                // Otherwise the mesh is split, and either part can be null when all its triangles
                // fall on one side.
                SplitOneMesh(curMesh, clipBounds, out ssMesh, out remainMesh);
                if (null != ssMesh)
                {
                    containedMeshes.Add(ssMesh);
                }
                if (null != remainMesh)
                {
                    remainMeshes.Add(remainMesh);
                }
                
            }
        }
        /// <summary>
        /// 切分某个网格
        /// 遍历网格,遵循包有归属关系-->依据中点
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="bounds"></param>
        /// <param name="containedMesh"></param>
        /// <param name="remainMesh"></param>
        static void SplitOneMesh(RefBimMesh mesh, Box bounds, 
            out RefBimMesh containedMesh, out RefBimMesh remainedMesh)
        {
            
            List<int> containedTriNos = new List<int>();
            List<int> remainTriNos = new List<int>();
            int[] triNos = mesh._triNos;
            var meshLod = mesh._bimMesh.MeshLod;
            for (int i = 0; i < triNos.Length; i++)
            {
                int curNo = triNos[i];
                Vector3 triCenter = meshLod.GetTriCenter(curNo);
                // A triangle counts as contained when its center lies in the box, so a triangle
                // crossing the edge is never cut. With a box spanning x 0 to 10, a triangle
                // centered at x 9.8 is contained even if one vertex sits at x 12.
                if (bounds.Contains(triCenter.X, triCenter.Y, triCenter.Z))
                {
                    containedTriNos.Add(curNo);
                    continue;
                }
                remainTriNos.Add(curNo);
            }
            containedMesh = CreateFromSubTriNos(mesh, containedTriNos);
            remainedMesh = CreateFromSubTriNos(mesh, remainTriNos);
        }
        /// <summary>
        /// 转为网格数组
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static List<BimMesh> ToMeshes(List<RefBimMesh> meshes)
        {
            List<BimMesh> retMeshes = new List<BimMesh>();
            for (int i = 0; i < meshes.Count; i++)
            {
                RefBimMesh refMesh = meshes[i];
                // Empty references are skipped, so the result can be shorter than the input.
                if (refMesh.TriCount <= 0) continue;
                // Each reference becomes a standalone mesh, extracted from the source mesh through
                // its triangle numbers.
                BimMesh curMesh = MeshExtract<BimMesh>.CreateSubMesh(refMesh._bimMesh, new List<int>(refMesh._triNos));
                retMeshes.Add(curMesh);
            }
            return retMeshes;
        }
        /// <summary>
        /// 转为网格材质编号组
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static HashSet<int> ToMaterialNos(List<RefBimMesh> meshes)
        {
            // Duplicate numbers collapse, so the set can have fewer entries than the list.
            HashSet<int> retMeshes = new HashSet<int>();
            for (int i = 0; i < meshes.Count; i++)
            {
                RefBimMesh refMesh = meshes[i];
                retMeshes.Add(refMesh._bimMesh.MaterialNo);
            }
            return retMeshes;
        }
        /// <summary>
        /// 转为网格编号组
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static HashSet<int> ToMeshNos(List<RefBimMesh> meshes)
        {
            HashSet<int> retMeshes = new HashSet<int>();
            for (int i = 0; i < meshes.Count; i++)
            {
                RefBimMesh refMesh = meshes[i];
                retMeshes.Add(refMesh._bimMesh.No);
            }
            return retMeshes;
        }

    }


}
