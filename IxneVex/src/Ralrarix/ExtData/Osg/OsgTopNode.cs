/*
 * A pyramid node that tracks which source meshes overlap or lie within it and, after the tree is
 * built, which finer meshes its leaves reference. GroupLeafMesh runs after tree creation. It first
 * adjusts every node's mesh, then assigns each mesh to the leaf containing its X-Z center. Leaves
 * at level 4 or deeper are then split two more steps, reading sub files one level further at each
 * step and packing the deepest nodes' meshes into one. Meshes and SubNodes come from the
 * TileTopNode base, and LeafMeshes holds the references OsgTopWriter later records as a leaf's
 * subs.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class OsgTopNode : TileTopNode
    {
        public bool IsSmoothed;
        public List<RefTileMesh> LeafMeshes = new List<RefTileMesh>();
        /// <summary>
        /// Starts equal to Range and grows to cover the bounds of meshes contained in the node once
        /// CalcRangeWithContainedMesh runs.
        /// </summary>
        public Rect RangeWithContainedMesh;

        public OsgTopNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
            : base(groupId, range, level, xIndex, zIndex)
        {
            this.RangeWithContainedMesh = Range;
        }
        private List<RefTileMesh> _overlapMeshes = new List<RefTileMesh>();
        /// <summary>
        /// -1 until SplitLeafRecursive records the depth at which this node was reached.
        /// </summary>
        private int _downLevel = -1;

        public override TileNode NewNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
        {
            return new OsgTopNode(groupId, range, level, xIndex, zIndex);
        }
        public void CreateSubNodesAndAttachMeshes(List<RefTileMesh> srcMeses)
        {
            // The parent's range is computed before CreateSubNodes, then each new child computes
            // its own range against the same mesh list.
            this.CalcRangeWithContainedMesh(srcMeses);
            this.CreateSubNodes();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                (SubNodes[i] as OsgTopNode).CalcRangeWithContainedMesh(srcMeses);
            }
        }

        private void CalcRangeWithContainedMesh(List<RefTileMesh> meshes)
        {
            // A non-empty overlap list marks the ranges as already computed; a node with no
            // overlapping meshes recomputes on every call.
            if (_overlapMeshes.Count > 0)
            {
                return;
            }
            _overlapMeshes = TopHelper.SelectOverlapMeshes(Range, meshes);
            var meshesContained = TopHelper.SelectContainedMeshes(Range, meshes);
            // Without contained meshes the range resets to Range, dropping any earlier union.
            if (meshesContained.Count > 0)
            {
                var rangeContain = BoundsHelper.CalcMeshesRange(meshesContained);
                this.RangeWithContainedMesh = Rect.Union(Range, rangeContain);
            }
            else
            {
                this.RangeWithContainedMesh = Range;
            }
        }


        public static void GroupLeafMesh(TileTopNode rootNode, List<RefTileMesh> meshes, ILongTaskListener listener, string taskName)
        {
            // Runs on every node in the tree before any mesh is dispatched to a leaf.
            AdjustNodesRecusive(rootNode);


            var leafNodes = rootNode.EnumLeafNode();
            for (int i = 0; i < leafNodes.Count; i++)
            {
                (leafNodes[i] as OsgTopNode).LeafMeshes.Clear();
            }
            // 将每个模型分配到包含其中心的叶节点
            for (int i = 0; i < meshes.Count; i++)
            {
                var mesh = meshes[i];
                double x = mesh.Center.X;
                double y = mesh.Center.Z;

                for (int j = 0; j < leafNodes.Count; j++)
                {
                    var leaf = leafNodes[j] as OsgTopNode;
                    var range = leaf.Range;
                    // Rect.Contains includes edges, so a center on a shared border goes to the
                    // first leaf in enumeration order; a center outside every leaf is not assigned
                    // at all.
                    if (range.Contains(x, y))
                    {
                        leaf.LeafMeshes.Add(mesh);
                        break;
                    }
                }
            }

            int count = leafNodes.Count;
            for (int i = 0; i < leafNodes.Count; i++)
            {
                if (listener != null)
                {
                    listener.OnProgress(null, new LongTaskEventArgs(taskName, count, i, "叶结点"));
                }
                // Leaves above level 4 keep their assigned meshes as they are and get no sub
                // nodes.
                if (leafNodes[i].Level >= 4)
                {
                    (leafNodes[i] as OsgTopNode).SplitLeafRecursive(0);
                }
            }

        }

        private void SplitLeafRecursive(int downLevel)
        {
            if (LeafMeshes.Count <= 0)
            {
                return;
            }
            _downLevel = downLevel;
            // At depth 0, meshes below level 16 are replaced by their sub files; at depth 1, those
            // below level 17 are.
            var meshesUse = OsgTopNode.ReadSubMeshesBelowLevel(this.LeafMeshes, 16 + downLevel);
            // The second step stops here: its finer meshes become LeafMeshes and the node's own
            // Meshes are packed.
            if (downLevel > 0)
            {
                this.LeafMeshes = meshesUse;
                PackMesh();
                return;
            }
            this.CreateSubNodes();
            // The level-16 meshes go into the children's Meshes and LeafMeshes; the parent keeps
            // none in LeafMeshes afterwards.
            DipatchLeafToSubs(meshesUse);
            this.LeafMeshes.Clear();
            // Children that received no mesh are removed from the tree before recursing.
            SubNodes = FilterSplitableSubs();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                (SubNodes[i] as OsgTopNode).SplitLeafRecursive(downLevel + 1);
            }
        }
        private void PackMesh()
        {
            // Zero or one mesh is kept as it is.
            if (Meshes.Count <= 1)
            {
                return;
            }
            var meshesUse = new List<TileMesh>();
            for(int i = 0; i < Meshes.Count; i++)
            {
                meshesUse.Add(Meshes[i].ReadMesh());
            }

            var mesh = TopPack.PackMeshes(meshesUse, true);
            MeshProcess.AlignFilterSmall(mesh);
            Meshes.Clear();

            // If packing and filtering leave no triangles, the node ends with no meshes at all.
            if (mesh.Triangles.Length == 0)
            {
                return;
            }
            Meshes.Add(RefTileMesh.FromMesh(mesh));
        }
        private void DipatchLeafToSubs(List<RefTileMesh> leafMeshesUse)
        {
            // 将模型分发到子格子
            for (int i = 0; i < leafMeshesUse.Count; i++)
            {
                var mesh = leafMeshesUse[i];
                double x = mesh.Center.X;
                double y = mesh.Center.Z;

                // A center on a shared edge goes to the first matching child; a center outside all
                // children is dropped.
                for (int j = 0; j < SubNodes.Count; j++)
                {
                    var subNode = SubNodes[j] as OsgTopNode;
                    var range = subNode.Range;
                    if (range.Contains(x, y))
                    {
                        subNode.Meshes.Add(mesh);
                        subNode.LeafMeshes.Add(mesh);
                        break;
                    }
                }
            }
        }
        private List<TileNode> FilterSplitableSubs()
        {
            var result = new List<TileNode>();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                var sub = SubNodes[i] as OsgTopNode;
                if (sub.LeafMeshes.Count <= 0)
                {
                    continue;
                }
                result.Add(sub);
            }
            return result;
        }


        // 读取下一层某个最小级别以下的模型
        private static List<RefTileMesh> ReadSubMeshesBelowLevel(List<RefTileMesh> meshes, int maxLevel)
        {
            var result = new List<RefTileMesh>();
            var reader = new OsgTileMeshReader();
            for (int i = 0; i < meshes.Count; i++)
            {
                var mesh = meshes[i];
                // Example with maxLevel 16: a level-15 mesh with four sub files becomes four new
                // meshes, while a level-15 mesh without sub files and any level-16 mesh are kept.
                // Only one level is read down per call.
                if (mesh._Level < maxLevel)
                {
                    var names = meshes[i].ReadSubFiles();
                    foreach(var name in names)
                    {
                        result.Add(new RefTileMesh(name, reader));
                    }
                    if (names.Count > 0)
                    {
                        continue;
                    }
                }
                result.Add(mesh);
            }
            return result;
        }

        // 节点的模型进行一些调整  递归
        private static void AdjustNodesRecusive(TileTopNode rootNode)
        {
            var nodes = new List<TileNode>();
            rootNode.EnumNodesRecursive(nodes);
            foreach(var node in nodes)
            {
                (node as OsgTopNode).AdjustVerticalShape();
            }

        }

        private void AdjustVerticalShape()
        {
            // Smoothed nodes are left unchanged. Otherwise Meshes[0] is read, so the node must
            // hold a mesh, and the list is replaced by that one adjusted mesh, dropping any
            // others.
            if (this.IsSmoothed)
            {
                return;
            }
            var mesh = Meshes[0].ReadMesh();
            MeshProcess.AdjustVertical(mesh);
            Meshes.Clear();
            Meshes.Add(RefTileMesh.FromMesh(mesh));
        }
    }
}
