/*
 * Builds a level-of-detail octree over a BimScene and writes it out. BimTopBuilder wraps every
 * mesh that has triangles in a RefBimMesh that refers to all of its triangles, and hands them to a
 * root BimTopNode over an inflated square bound. Each node keeps the meshes BimLod.GroupByLod
 * assigns to it and splits the rest over up to eight octant children. It folds back children
 * BimLod judges small, then recurses, collecting tile infos children first. Texture numbers are
 * then registered top-down. Writing walks the tree again, parent first, and reports a
 * remaining-time estimate through static counters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Tile;
using Ralrarix.ToolLib.Mat;
using System.Windows;
using System.Windows.Forms;

namespace BelviTec
{
    class BimTopBuilder
    {
        ILongTaskListener _listener;

        public BimTopBuilder(ILongTaskListener listener)
        {
            _listener = listener;
        }

        public void BuildTop(BimScene scene, string destDir)
        {
            destDir = StorageHelper.ToValidDir(destDir);
            // Texture infos are prepared before the build, since each node asks TextureManager for
            // its meshes' texture numbers.
            scene.TextureManager.PrepareInfos();
            List<TileInfo> nodeInfos;
            // At most 7000 triangles per node; a failed build throws to the caller and nothing is
            // written.
            var bimNode = BuildNodeLod(scene, 7000,  out nodeInfos, _listener);
            if (bimNode != null)
            {
                TileInfo topInfo = bimNode.CreateInfoFromNode();

                // The destination is created only after the tree exists. It then receives the
                // scene with the root tile info, a JSON index of every node's info, and the mesh
                // data node by node.
                StorageHelper.CreateDirTrunc(destDir);
                BimSceneWriter.Write(destDir, scene, new List<TileInfo>() { topInfo }, _listener);
                TileInfoWriter.WriteJsonIndex(destDir, bimNode.Name, nodeInfos);

                bimNode.WriteMeshData(scene, destDir, _listener);
            }
        }

        /// <summary>
        /// The build cube is the square bound of all meshes grown by 1% of its radius, so a radius
        /// of 200 adds 2; the root is level 0 with every index 0.
        /// </summary>
        BimTopNode BuildNodeLod(BimScene scene, int maxTriCount, out List<TileInfo> nodeInfos, ILongTaskListener listener)
        {
            nodeInfos = new List<TileInfo>();
            try
            {
                var refMeshes = PrepareSrcRefMeshes(scene.EnumMeshes(), listener);
                var bounds = BoundsHelper.CalcSquareBounds(refMeshes);
                double dmll = bounds.Radius * 0.01;
                bounds.Inflate(dmll);
                var topNode = new BimTopNode(bounds, 0, 0, 0, 0);
                topNode.BuildLod(scene, refMeshes, maxTriCount, nodeInfos, listener);
                return topNode;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports progress at meshes 0, 100, 200 and so on when a listener is given. It drops
        /// meshes with no triangles, so every RefBimMesh starts with at least one triangle.
        /// </summary>
        static List<RefBimMesh> PrepareSrcRefMeshes(List<BimMesh> meshes, ILongTaskListener listener)
        {
            var destMeshes = new List<RefBimMesh>();
            var total = meshes.Count;
            for (var i = 0; i < meshes.Count; i++)
            {
                if (i % 100 == 0)
                {
                    if (listener != null)
                    {
                        listener.OnProgress(null, new LongTaskEventArgs("扫描Mesh信息", total, i, ""));
                    }
                }
                var mesh = meshes[i];
                var triCount = mesh.Triangles.Length;
                if (triCount > 0)
                {
                    var rm = new RefBimMesh(mesh, GetAllTriNos(triCount));
                    destMeshes.Add(rm);
                }
            }
            return destMeshes;
        }

        /// <summary>
        /// Lists indices 0 to triCount - 1, so 3 gives [0, 1, 2] and the RefBimMesh first refers to
        /// its whole mesh.
        /// </summary>
        static List<int> GetAllTriNos(int triCount)
        {
            List<int> triNos = new List<int>(triCount);
            for (var i = 0; i < triCount; i++)
            {
                triNos.Add(i);
            }
            return triNos;
        }
    }

    /// <summary>
    /// One cube of the octree; its own meshes become a BimMeshGroup written under its name, and its
    /// children hold what GroupByLod passed down.
    /// </summary>
    class BimTopNode : TileNode
    {
        /// <summary>
        /// Static, so shared by every node and every tree: BuildLod resets them and the
        /// remaining-time estimate reads them, so two builds running together would mix their
        /// counts.
        /// </summary>
        public static int TotalTriCount;
        public static int FinishedTotalTriCount;

        List<RefBimMesh> _srcMeshes = new List<RefBimMesh>();
        public readonly uint YIndex;

        /// <summary>
        /// DefineBounds is the fixed cube used for grouping and splitting; _meshBounds starts equal
        /// to it and is replaced by the bounds of the actual meshes once the node is built.
        /// </summary>
        public readonly Box DefineBounds;
        Box _meshBounds;

        TileInfo _tileInfo;
        float _maxTriSize;

        BimMeshGroup _selfGroup;
        List<RefBimMesh> _meshesSelf = new List<RefBimMesh>();

        List<int> _selfTextureNos;
        List<int> _subTextureNos;

        const int MinTriCountForTime = 100000;
        static DateTime _StartTime;

        /// <summary>
        /// The base class receives group 0, a flat rectangle from the box, and the X and Z indices;
        /// the Y index is kept here.
        /// </summary>
        public BimTopNode(Box bounds, uint level, uint xIndex, uint yIndex, uint zIndex)
            : base(0, bounds.ToRect(), level, xIndex, zIndex)
        {
            DefineBounds = bounds;
            _meshBounds = bounds;
            YIndex = yIndex;
        }

        /// <summary>
        /// Level 2 with indices x 3, y 1, z 0 gives "2_3_1_0"; the name labels the mesh group, the
        /// tile info and the parent's Subs entry.
        /// </summary>
        protected override string GetName()
        {
            return string.Format("{0}_{1}_{2}_{3}", Level, XIndex, YIndex, ZIndex);
        }

        //不使用的方法，纯粹为了满足基类
        public override TileNode NewNode(uint groupId, Rect range,uint level, uint xIndex, uint zIndex)
        {
            return null;
        }

        public TileNode NewNode(Box bounds,uint level, uint xIndex, uint yIndex, uint zIndex)
        {
           return new BimTopNode(bounds,level,xIndex,yIndex,zIndex);
        }

        public Box GetBounds()
        {
            return _meshBounds;
        }

        public TileInfo CreateInfoFromNode()
        {
            return _tileInfo;
        }

        public void CreateSubNodes()
        {
        }

        public float MaxTriSize
        {
            get
            {
                return _maxTriSize;
            }
        }

        /// <summary>
        /// Must run on the root before WriteMeshData, which writes the self groups built here;
        /// texture registration follows only after the whole tree exists.
        /// </summary>
        public void BuildLod(BimScene scene, List<RefBimMesh> meshes, int maxTriCount, List<TileInfo> resultInfos, ILongTaskListener listener)
        {
            FinishedTotalTriCount = 0;
            TotalTriCount = RefBimMesh.CalcTotalTriCount(meshes);
            _srcMeshes = meshes;
            BuildLodRecursive(scene, maxTriCount, resultInfos, listener, "构建LOD");

            PackTextureRecursive(scene);
        }

        void BuildLodRecursive(BimScene scene, int maxTriCount, List<TileInfo> resultInfos, ILongTaskListener listener, string taskName)
        {
            // Only the root can arrive here empty, since SplitSubNode creates children only for
            // octants that received meshes; such a node keeps no self group or tile info.
            if (_srcMeshes.Count <= 0)
            {
                return;
            }

            if (listener != null)
            {
                var ea = new LongTaskEventArgs(taskName, 0, 0, Name);
                listener.OnProgress(null, ea);
            }

            _meshBounds = BoundsHelper.CalcMeshesBounds(_srcMeshes);
            _maxTriSize = RefBimMesh.CalcMaxTriSize(_srcMeshes);

            List<RefBimMesh> meshesSelf;
            List<RefBimMesh> meshesSub;
            BimLod.GroupByLod(scene, DefineBounds, _srcMeshes, out meshesSelf, out meshesSub, maxTriCount);
            // Children are split off before merging, because MergeTooLessTriSubToSelf judges each
            // child by the meshes it received.
            SplitSubNode(meshesSub);
            MergeTooLessTriSubToSelf(meshesSelf, maxTriCount);

            _meshesSelf = meshesSelf;
            // Texture numbers are marked after the merge so that meshes folded back from small
            // children count as this node's own.
            MarkTextureNos(scene);


            _selfGroup = PrepareSelfGroup();
            for (var i = 0; i < SubNodes.Count; i++)
            {
                var subNode = (BimTopNode)SubNodes[i];
                subNode.BuildLodRecursive(scene, maxTriCount, resultInfos, listener, taskName);
            }

            // The tile info is added after the children recurse, so every child's info precedes
            // its parent's in resultInfos.
            _tileInfo = PrepareTileInfo(_selfGroup);
            resultInfos.Add(_tileInfo);
        }

        /// <summary>
        /// Children that BimLod.IsSmallDataNode accepts are removed and their meshes are appended
        /// to meshesSelf, which becomes _meshesSelf; only the remaining children stay in SubNodes.
        /// </summary>
        void MergeTooLessTriSubToSelf(List<RefBimMesh> meshesSelf, int maxTriCount)
        {
            var newSubNodes = new List<TileNode>();
            for (var i = 0; i < SubNodes.Count; i++)
            {
                var subNode = (BimTopNode)SubNodes[i];
                if (BimLod.IsSmallDataNode(subNode._srcMeshes, maxTriCount))
                {
                    meshesSelf.AddRange(subNode._srcMeshes);
                }
                else
                {
                    newSubNodes.Add(subNode);
                }
            }
            SubNodes = newSubNodes;
        }

        void MarkTextureNos(BimScene scene)
        {
            _selfTextureNos = scene.TextureManager.GetTextureNos(_meshesSelf);
            var enumSubMeshes = EnumSubNodeMeshes();
            _subTextureNos = scene.TextureManager.GetTextureNos(enumSubMeshes);
        }

        List<RefBimMesh> EnumSubNodeMeshes()
        {
            var list = new List<RefBimMesh>();
            for (var i = 0; i < SubNodes.Count; i++)
            {
                var subNode = (BimTopNode)SubNodes[i];
                list.AddRange(subNode._srcMeshes);
            }
            return list;
        }

        BimMeshGroup PrepareSelfGroup()
        {
            if (_meshesSelf.Count <= 0)
            {
                return new BimMeshGroup(Name, new List<BimMesh>());
            }
            return new BimMeshGroup(Name, RefBimMesh.ToMeshes(_meshesSelf));
        }

        /// <summary>
        /// Bounds come from the actual meshes, not the grouping cube. Subs lists the children's
        /// names, and GeometricError is the largest triangle size among all meshes the node
        /// received, including those passed to children.
        /// </summary>
        TileInfo PrepareTileInfo(BimMeshGroup meshGroup)
        {
            TileInfo tileInfo;
            if (meshGroup != null && meshGroup.Meshes.Count > 0)
            {
                tileInfo = TileInfo.CreateFromMeshGroup(meshGroup);
                tileInfo.Bounds = TileInfoBase.ToBoundsFloat(_meshBounds);
            }
            else
            {
                tileInfo = new TileInfo(Name, _meshBounds, 0);
            }
            List<string> subNames = new List<string>();
            for (var i = 0; i < SubNodes.Count; i++)
            {
                var subNode = (BimTopNode)SubNodes[i];
                subNames.Add(subNode.Name);
            }
            tileInfo.Subs = subNames.ToArray();
            tileInfo.GeometricError = MaxTriSize;
            return tileInfo;
        }

        public void WriteMeshData(BimScene scene, string destDir, ILongTaskListener listener)
        {
            _StartTime = DateTime.Now;
            WriteMeshDataRecursive(scene, destDir, listener, "输出结点");
        }

        /// <summary>
        /// The node's triangles are counted as finished before its group is written, so the label
        /// already includes them.
        /// </summary>
        void WriteMeshDataRecursive(BimScene scene, string destDir, ILongTaskListener listener, string taskName)
        {
            FinishedTotalTriCount += RefBimMesh.CalcTotalTriCount(_meshesSelf);
            WritefMeshGroup(scene, _selfGroup, destDir, listener, taskName, PrepareLeftTimeString());

            for (var i = 0; i < SubNodes.Count; i++)
            {
                var subNode = (BimTopNode)SubNodes[i];
                subNode.WriteMeshDataRecursive(scene, destDir, listener, taskName);
            }
        }

        /// <summary>
        /// Gives a blank unless the total exceeds 100000 and both the finished and remaining counts
        /// reach 100000. For 1000000 triangles with 250000 done after 50 seconds, each takes 2000
        /// ticks, so the 750000 left estimate 150 seconds.
        /// </summary>
        string PrepareLeftTimeString()
        {
            if (TotalTriCount <= MinTriCountForTime)
            {
                return "";
            }
            if (FinishedTotalTriCount < MinTriCountForTime)
            {
                return "";
            }
            var leftTriCount = TotalTriCount - FinishedTotalTriCount;
            if (leftTriCount < MinTriCountForTime)
            {
                return "";
            }
            float ticksPetTri = (DateTime.Now - _StartTime).Ticks / (float)FinishedTotalTriCount;
            long ticksTotalLeft = (long)(leftTriCount * ticksPetTri);
            if (ticksTotalLeft < 0)
            {
                return "";
            }
            string tl = LongTaskTimeHelper.FormatTimeString(new TimeSpan(ticksTotalLeft), 1);
            return " 剩余时间：" + tl;
        }

        /// <summary>
        /// Parents register before their children, so a node registers only the numbers
        /// GetUnRegisteredNos still returns after all its ancestors have run.
        /// </summary>
        void PackTextureRecursive(BimScene scene)
        {
            var leftNos = scene.TextureManager.GetUnRegisteredNos(_selfTextureNos);
            if (leftNos.Count > 0)
            {
                scene.TextureManager.RegisterTexturePackNos(leftNos);
            }
            for (var i = 0; i < SubNodes.Count; i++)
            {
                var subNode = (BimTopNode)SubNodes[i];
                subNode.PackTextureRecursive(scene);
            }
        }

        /// <summary>
        /// Cuts the cube into 2×2×2 octants whose edge is half the X edge and offers the meshes to
        /// each in turn. The first output of ClipAndSplitMesh becomes a child and the second is
        /// offered to the next octant, stopping once nothing remains.
        /// </summary>
        void SplitSubNode(List<RefBimMesh> meshes)
        {
            //没有可以分解的数据，直接返回
            if (meshes.Count <= 0)
            {
                return;
            }
            uint crossCount = 2;

            var lodmin = DefineBounds.Min;
            var length = DefineBounds.Size.X / crossCount;

            var splitMeshes = meshes;
            List<RefBimMesh> currentMeshes = new List<RefBimMesh>();
            List<RefBimMesh> outMeshes = new List<RefBimMesh>();
            for (var y = 0U; y < crossCount; y++)
            {
                for (var x = 0U; x < crossCount; x++)
                {
                    for (var z = 0U; z < crossCount; z++)
                    {
                        // The innermost variable z steps along X, x along Y and y along Z, and the
                        // child indices follow the same axes as parent index × 2 + offset. Under a
                        // root cube at (0,0,0) with edge 100, y=0, x=1, z=0 gives X 0–50, Y
                        // 50–100, Z 0–50 and indices 0, 1, 0.
                        Box lodBox = new Box(
                            new Point3(lodmin.X + length * z, lodmin.Y + length * x, lodmin.Z + length * y),
                            new Point3(lodmin.X + length * (z + 1), lodmin.Y + length * (x + 1), lodmin.Z + length * (y + 1)));
                        RefBimMesh.ClipAndSplitMesh(splitMeshes, lodBox, out currentMeshes, out outMeshes);
                        if (currentMeshes.Count > 0)
                        {
                            var level = Level + 1;
                            var subxIndex = XIndex * crossCount + z;
                            var subyIndex = YIndex * crossCount + x;
                            var subzIndex = ZIndex * crossCount + y;
                            var subNode = (BimTopNode)NewNode(lodBox, level, subxIndex, subyIndex, subzIndex);
                            subNode._srcMeshes = currentMeshes;
                            this.SubNodes.Add(subNode);
                        }
                        if (outMeshes.Count <= 0)
                        {
                            return;
                        }
                        splitMeshes = outMeshes;
                    }
                }
            }
        }

        /// <summary>
        /// The progress label is the group name, prefixed by the remaining-time text when there is
        /// one; the group is written through the scene's XzWriter.
        /// </summary>
        static void WritefMeshGroup(BimScene scene, BimMeshGroup group, string destDir, ILongTaskListener listener, string taskName, string leftTimeString)
        {
            if (listener != null)
            {
                var cname = group.Name;
                if (!string.IsNullOrEmpty(leftTimeString))
                {
                    cname = leftTimeString + " " + cname;
                }
                var ea = new LongTaskEventArgs(taskName, 0, 0, cname);
                listener.OnProgress(null, ea);
            }
            scene.XzWriter.WriteMeshGroup(destDir, group);
        }
    }
}
