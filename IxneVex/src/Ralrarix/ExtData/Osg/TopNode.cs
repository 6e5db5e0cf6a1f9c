/*
 * Represents one square cell of the top quadtree and the meshes attached to it. A node splits its
 * Range into four children, each named by group, level and x/z index, and records the meshes whose
 * X and Z centre falls inside. GroupLeafMesh is the driver once the tree exists. It passes each
 * unsmoothed node's first mesh through MeshProcess.AdjustVertical, then spreads the given meshes
 * over the current leaves. Leaves at level 4 or deeper get one more split step, whose children
 * load finer tile files and pack their meshes into a single textured mesh. Meshes holds what is
 * written for a node; LeafMeshes holds what its leaf entries point to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 顶部节点
    /// </summary>
    class TopNode
    {
        /// <summary>
        /// AdjustVerticalShape reads Meshes[0], so every node that is not IsSmoothed needs at least
        /// one mesh before GroupLeafMesh runs.
        /// </summary>
        public List<TopMesh> Meshes = new List<TopMesh>();
        public List<TopNode> SubNodes = new List<TopNode>();
        /// <summary>
        /// Holds the meshes whose centre lies in this node while it is a leaf. After a split they
        /// move to the children and this list is emptied.
        /// </summary>
        public List<TopMesh> LeafMeshes = new List<TopMesh>();
        public bool IsSmoothed;

        public readonly string Name;
        public readonly Rect Range;
        public readonly uint GroupId;
        public readonly uint Level;
        public readonly uint XIndex;
        public readonly uint ZIndex;
        /// <summary>
        /// Starts equal to Range. CalcRangeWithContainedMesh widens it to the union of Range and
        /// the bounds of the meshes chosen by TopHelper.SelectContainedMeshes.
        /// </summary>
        public Rect RangeWithContainedMesh;

        /// <summary>
        /// Also acts as a cache flag: a non-empty list makes CalcRangeWithContainedMesh return
        /// early. A node with no overlapping meshes is therefore recomputed on each call.
        /// </summary>
        private List<TopMesh> _overlapMeshes = new List<TopMesh>();
        /// <summary>
        /// Stays -1 until SplitLeafRecursive reaches this node with meshes. It then records the
        /// node's depth below the leaf that started the split.
        /// </summary>
        private int _downLevel = -1;

        public TopNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
        {
            Range = range;
            GroupId = groupId;
            Level = level;
            XIndex = xIndex;
            ZIndex = zIndex;
            // For example, group 0, level 3, x 6, z 2 gives the name 0_3_6_2, which TopWriter uses
            // for sub-node names and index entries.
            Name = GroupId + "_" + Level + "_" + XIndex + "_" + ZIndex;
            RangeWithContainedMesh = Range;
        }

        /// <summary>
        /// Computes the extended range for this node and its four children. CreateSubNodes returns
        /// early when children already exist, so repeated calls keep the same child objects.
        /// </summary>
        public void CreateSubNodesAndAttachMeshes(List<TopMesh> srcMeses)
        {
            CalcRangeWithContainedMesh(srcMeses);
            CreateSubNodes();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                SubNodes[i].CalcRangeWithContainedMesh(srcMeses);
            }
        }

        private void CreateSubNodes()
        {
            if (SubNodes.Count > 0)
            {
                return;
            }

            // Children are added row by row with x varying fastest, so entries 0 to 3 sit at
            // (0,0), (1,0), (0,1) and (1,1). A parent at level 2 with x 3 and z 1 yields level 3
            // children at x 6 or 7 and z 2 or 3, each covering a quarter of the range.
            uint totalItem = 2;
            double subWidth = Range.Width / totalItem;
            double subHeight = Range.Height / totalItem;
            for (uint y=0; y< totalItem; ++y)
            {
                for (uint x=0; x < totalItem; ++x )
                {
                    uint level = Level + 1;
                    uint xIndex = XIndex * totalItem + x;
                    uint zIndex = ZIndex * totalItem + y;
                    Rect range = new Rect(Range.X + subWidth * x, Range.Y + subHeight * y, 
                        subWidth, subHeight);
                    TopNode node = new TopNode(GroupId, range, level, xIndex, zIndex);
                    SubNodes.Add(node);
                }
            }
        }

        private void CalcRangeWithContainedMesh(List<TopMesh> meshes)
        {
            if (_overlapMeshes.Count>0)
            {
                return;//already calc
            }
            _overlapMeshes = TopHelper.SelectOverlapMeshes(Range, meshes);

            List<TopMesh> containedMeshes = TopHelper.SelectContainedMeshes(Range, meshes);

            if (containedMeshes.Count > 0)
            {
                Rect containedRange = TopHelper.CalcMeshesRange(containedMeshes);
                RangeWithContainedMesh = Rect.Union(Range, containedRange);
            }
            else
            {
                RangeWithContainedMesh = Range;
            }
        }

        /// <summary>
        /// Collects nodes in depth-first pre-order and keeps those without children, so leaves come
        /// out in the order the recursion visits them.
        /// </summary>
        private List<TopNode> EnumLeafNode()
        {
            List<TopNode> allNodes = new List<TopNode>();
            EnumNodesRecursive(allNodes);

            List<TopNode> result = new List<TopNode>();
            foreach (var node in allNodes)
            {
                if (node.SubNodes.Count<=0)//是叶节点
                {
                    result.Add(node);
                }
            }
            return result;
        }

        private void EnumNodesRecursive(List<TopNode> result)
        {
            result.Add(this);
            if (SubNodes.Count > 0)
            {
                foreach (var node in SubNodes)
                {
                    node.EnumNodesRecursive(result);
                }
            }
        }

        public static void GroupLeafMesh(TopNode rootNode, List<TopMesh> meshes,
            ILongTaskListener listener, string taskName)
        {
            // Adjustment runs before any leaf is split, so the packed meshes created later are not
            // adjusted. The leaf list is taken here, so children created by splitting are not
            // filled by the loop below.
            AdjustNodesRecusive(rootNode);

            var allLeafNodes = rootNode.EnumLeafNode();

            for (int i = 0; i < allLeafNodes.Count; i++)
            {
                allLeafNodes[i].LeafMeshes.Clear();
            }

            for (int i = 0; i < meshes.Count; i++)
            {
                TopMesh msh = meshes[i];
                double mshCenterX = msh.Center.X;
                double mshCenterZ = msh.Center.Z;
                for (int j = 0; j < allLeafNodes.Count; j++)
                {
                    TopNode node = allLeafNodes[j];
                    // Each mesh goes to the first leaf, in pre-order, whose Range contains its X
                    // and Z centre. The break prevents it from being attached twice, and a mesh
                    // outside every leaf is not attached at all.
                    if (node.Range.Contains(mshCenterX, mshCenterZ))
                    {
                        node.LeafMeshes.Add(msh);
                        break;
                    }
                }
            }

            int total = allLeafNodes.Count;

            for (int i = 0; i < allLeafNodes.Count; i++)
            {
                if (listener!=null)
                {
                    listener.OnProgress(null,new LongTaskEventArgs(taskName,total,i,"叶节点"));
                }
                // Only leaves at level 4 or deeper are split. Shallower leaves keep their
                // LeafMeshes as they are.
                if (allLeafNodes[i].Level >= 4) //从Level4个开始分裂
                {
                    allLeafNodes[i].SplitLeafRecursive(0);
                }
            }
        }

        /// <summary>
        /// Works on two depths only. At downLevel 0, the leaf expands its meshes below level 16,
        /// creates four children, hands each mesh to the child that holds its centre, and recurses
        /// into children that got meshes. At downLevel 1, the child expands below level 17 into
        /// LeafMeshes, packs its Meshes (which still hold the meshes dispatched from the parent),
        /// and stops. No child is ever split again.
        /// </summary>
        private void SplitLeafRecursive(int downLevel)
        {
            if (LeafMeshes.Count <= 0)
            {
                return;//没mesh，停止分裂
            }
            _downLevel = downLevel;

            var leafMeshesUse = ReadSubMeshesBelowLevel(LeafMeshes, 16 + downLevel);
            if (downLevel>0)
            {
                LeafMeshes = leafMeshesUse;
                //打包
                PackMesh();
                return;
            }

            //再创建4个叶
            CreateSubNodes();
            DipatchLeafToSubs(leafMeshesUse);
            // The parent is no longer a leaf, so its entries now live only in the children.
            LeafMeshes.Clear();//从叶子转站父节点了

            // Children without meshes are dropped, which also keeps them out of output and out of
            // later leaf enumeration.
            SubNodes = FilterSplitableSubs();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                SubNodes[i].SplitLeafRecursive(downLevel+1);
            }
        }

        /// <summary>
        /// Zero or one mesh is left unpacked. Otherwise all meshes are loaded and packed into one
        /// mesh with a shared texture atlas, then filtered by MeshProcess.AlignFilterSmall. The
        /// node keeps that single mesh only if triangles remain, so Meshes can end up empty.
        /// </summary>
        private void PackMesh()
        {
            if (Meshes.Count <= 1)
            {
                return;//一个也不打包
            }

            List<OsgMesh> osgMeshes = new List<OsgMesh>();
            for (int i = 0; i < Meshes.Count; i++)
            {
                osgMeshes.Add(Meshes[i].ReadMesh());
            }
            OsgMesh packMesh = TopPack.PackMeshes(osgMeshes);
            MeshProcess.AlignFilterSmall(packMesh);  
            Meshes.Clear();
            if (packMesh.Triangles.Length!=0)
            {
                Meshes.Add(TopMesh.FromMesh(packMesh));
            }
        }

        private void DipatchLeafToSubs(List<TopMesh> leafMeshesUse)
        {
            for (int i = 0; i < leafMeshesUse.Count; i++)
            {
                TopMesh msh = leafMeshesUse[i];
                double mshCenterX = msh.Center.X;
                double mshCenterZ = msh.Center.Z;
                for (int j = 0; j < SubNodes.Count; j++)
                {
                    TopNode node = SubNodes[j];
                    // The first child whose range contains the centre wins. The mesh goes into
                    // both Meshes, which PackMesh packs, and LeafMeshes, which the next depth
                    // expands.
                    if (node.Range.Contains(mshCenterX, mshCenterZ))//group,range不重叠
                    {
                        node.Meshes.Add(msh);
                        node.LeafMeshes.Add(msh);
                        break;
                    }
                }
            }
        }

        private List<TopNode> FilterSplitableSubs()
        {
            List<TopNode> result = new List<TopNode>();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                TopNode node = SubNodes[i];
                if (node.LeafMeshes.Count > 0)
                {
                    result.Add(node);
                }
            }
            return result;
        }

     
        //简化到maxLevel以下
        private static List<TopMesh> ReadSubMeshesBelowLevel(List<TopMesh> meshes, int maxLevel)
        {
            // Expands only one step. A mesh whose _Level is below maxLevel is replaced by all its
            // sub files, or kept when it has none; a mesh at or above maxLevel is kept. With
            // maxLevel 16, a level 15 mesh with four sub files becomes four entries, and those are
            // not checked again.
            List<TopMesh> result = new List<TopMesh>();
            for (int i = 0; i < meshes.Count; i++)
            {
                TopMesh meshCur = meshes[i];
                if (meshCur._Level < maxLevel)//没到叶节点，从子文件查
                {
                    bool hasSub = false;
                    foreach (var subFileName in meshes[i].ReadSubFiles())
                    {
                        result.Add(new TopMesh(subFileName));
                        hasSub = true;
                    }
                    if (!hasSub)
                    {
                        result.Add(meshCur);
                    }
                }
                else//达到叶节点need to divide，则不能折叠
                {
                    result.Add(meshCur);
                }
            }
            return result;
        }

        private static void AdjustNodesRecusive(TopNode rootNode)
        {
            List<TopNode> allNodes = new List<TopNode>();
            rootNode.EnumNodesRecursive(allNodes);
            foreach (var node in allNodes)
            {
                node.AdjustVerticalShape();
            }
        }

        /// <summary>
        /// The mesh list is replaced by a single TopMesh built from the adjusted copy of the first
        /// mesh. Nodes marked IsSmoothed are left untouched.
        /// </summary>
        private void AdjustVerticalShape()
        {
            if (!IsSmoothed)
            {
                OsgMesh mesh = Meshes[0].ReadMesh();
                MeshProcess.AdjustVertical(mesh);
                Meshes.Clear();
                Meshes.Add(TopMesh.FromMesh(mesh));
            }
        }

    }
}
