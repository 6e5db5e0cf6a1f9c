/*
 * Keeps an R-tree over rectangles in a flat list of RTreeNode objects numbered from 1, with the
 * root held separately and the overall extent widened on every insert. Insert descends from the
 * root through InsertInner, picking a child branch by least volume growth, and when the root
 * splits it grows a new root above the old one. Search and SearchLeafNode walk down by rectangle
 * intersection and return stored ids or leaf numbers. Delete removes one branch by handle and
 * removes parents that become empty. Branch capacity comes from the configuration, so LoadConfig
 * has to run before LoadFromStream, which reads nodes in the order SaveToStream writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel.Storage;
using System.Windows;
using Ralrarix.Kernel;
using System.IO;

namespace Ralrarix.GeoData.Storage.RTree
{
    /// <summary>
    /// 存储空间索引可用的空间数据索引类
    /// </summary>
    public class RTreeIndex
    {
        #region 成员变量声明

        /// <summary>
        /// Node number n lives at index n-1; after loading, a slot holds null where a blank node
        /// was stored for it.
        /// </summary>
        private List<RTreeNode> _nodes = null;
        /// <summary>
        /// Current root; Insert replaces it when the root splits, and LoadFromStream sets it from
        /// the stored root number.
        /// </summary>
        private RTreeNode _rootNode = null;
        /// <summary>
        /// Union of all rectangles passed to Insert; Delete does not shrink it.
        /// </summary>
        private Rect _range;
        /// <summary>
        /// Maximum branches per node above the leaf level.
        /// </summary>
        private int _middleCount = 256;
        /// <summary>
        /// Maximum branches per leaf node.
        /// </summary>
        private int _leafCount = 256;
        /// <summary>
        /// Leaf data-size limit checked by RTreeNode.AddBranch; zero or less turns the check off
        /// (see IsIgnoreNodeSize).
        /// </summary>
        private int _maxNodeSize = 65536;
        /// <summary>
        /// Maps a geometry number to the handle of the leaf slot that holds it; filled by
        /// AddGeometryToPackage each time a leaf stores a branch, including the re-adds during a
        /// split.
        /// </summary>
        private Hashtable<int, int> _hashNo2StoreInsert;
        private Hashtable<int, int> _hashNo2StoreDelete;
        /// <summary>
        /// Root number read from the configuration; the root node itself is set from the stream in
        /// LoadFromStream.
        /// </summary>
        private int _rootNo;
        /// <summary>
        /// When true, leaf splits try MethodSimple first.
        /// </summary>
        private bool _isSimpleSplit = false;

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数，构造一个缺省配置的 RTree 空间数据索引
        /// </summary>
        public RTreeIndex()
        {
            InitVar();
        }

        /// <summary>
        /// 构造函数，构造一个指定分块配置的RTree空间索引
        /// </summary>
        /// <param name="middleCount">中间结点的最大分支数</param>
        /// <param name="leafCount">叶子结点的最大分支数</param>
        /// <param name="maxNodeSize">叶子分块能承载的最大数据尺寸</param>
        public RTreeIndex(int middleCount, int leafCount, int maxNodeSize)
        {
            _middleCount = middleCount;
            _leafCount = leafCount;
            _maxNodeSize = maxNodeSize;
            InitVar();
        }

        /// <summary>
        /// Resets storage and creates node 1 as an empty leaf root, so GetNode(1) is the root of a
        /// fresh index; it runs after the counts are set so that root gets the configured leaf
        /// capacity.
        /// </summary>
        private void InitVar()
        {
            _nodes = new List<RTreeNode>();
            _hashNo2StoreInsert = new Hashtable<int, int>();
            _hashNo2StoreDelete = new Hashtable<int, int>();
            _isSimpleSplit = false;
            int rootNodeId = this.AddNode(0);
            _rootNode = this.GetNode(rootNodeId);
            _rootNode.Level = 0;
            _range = new Rect();
        }
        #endregion

        #region 配置序列化
        /// <summary>
        /// Null data keeps the current settings. Otherwise only the counts, root number and range
        /// are replaced, and nodes already created keep the capacity they were built with.
        /// </summary>
        public void LoadConfig(byte[] data)
        {
            if (data == null)
                return;
            RTreeIndexConfig config = ObjectSerializeHelper.FromBytes<RTreeIndexConfig>(data);
            if (config != null)
                this.InitFromConfig(config);
        }

        /// <summary>
        /// Serializes the counts, the current root number and the range through
        /// ObjectSerializeHelper; the nodes themselves are written by SaveToStream.
        /// </summary>
        public byte[] SaveConfig()
        {
            RTreeIndexConfig config = new RTreeIndexConfig();
            this.InitConfig(config);
            return ObjectSerializeHelper.ToBytes(config);
        }

        private void InitConfig(RTreeIndexConfig config)
        {
            config.MiddleCount = this._middleCount;
            config.LeafCount = this._leafCount;
            config.MaxNodeSize = this._maxNodeSize;
            // Without a root, RootNo keeps the config object's default.
            if (_rootNode != null)
            {
                config.RootNo = this._rootNode.No;
            }
            config.Range = this._range;
        }

        private void InitFromConfig(RTreeIndexConfig config)
        {
            this._middleCount = config.MiddleCount;
            this._leafCount = config.LeafCount;
            this._maxNodeSize = config.MaxNodeSize;
            this._rootNo = config.RootNo;
            this._range = config.Range;
        }
        #endregion

        #region 方法区
        #region 公共方法
        public RTreeNode GetRoot()
        {
            return this._rootNode;
        }

        public Rect GetRange()
        {
            return this._range;
        }

        /// <summary>
        /// 取得指定层次的一个分支/一块区域上可以承载的最大数量
        /// </summary>
        /// <param name="level">结点层次，0为叶子层</param>
        /// <returns></returns>
        public int GetBranchCount(int level)
        {
            // Level 0 is the leaf level; any positive level uses the middle count.
            if (level > 0)
                return _middleCount;
            else
                return _leafCount;
        }

        public int GetMaxNodeSize()
        {
            return this._maxNodeSize;
        }

        public bool IsIgnoreNodeSize
        {
            get { return this._maxNodeSize <= 0; }
        }

        public bool IsSimpleSplit
        {
            get { return this._isSimpleSplit; }
            set { this._isSimpleSplit = value; }
        }

        /// <summary>
        /// 取得最小的结点填充水平
        /// </summary>
        /// <param name="level">结点层次，0为叶子层</param>
        /// <returns>最小的结点填充水平</returns>
        public int GetMinNodeFill(int level)
        {
            // Half the capacity, rounded down: 256 gives 128, 5 gives 2.
            if (level > 0)
                return _middleCount / 2;
            else
                return _leafCount / 2;
        }

        public int NodeCount
        {
            get { return _nodes.Count; }
        }

        /// <summary>
        /// 取得指定结点，如果该结点还没有创建或者已被移出则返回null
        /// </summary>
        /// <param name="no">结点编号</param>
        /// <returns>指定编号的结点</returns>
        public RTreeNode GetNode(int no)
        {
            // Numbers are 1-based (AddNode sets No to the list count), so 0, negative numbers and
            // numbers past the end give null.
            if (no <= 0 || no > this._nodes.Count)
                return null;
            return (this._nodes[no - 1]);
        }

        internal Rect GetNodeRange(int no)
        {
            return this.GetNode(no).Bounds;
        }

        internal Rect GetBranchRect(int handle)
        {
            // The handle is split back into node number and slot by RTreeHandle; an unknown node
            // gives a default Rect instead of throwing.
            int nodeNo = RTreeHandle.GetNodeNo(handle);
            int nBranchIndex = RTreeHandle.GetBranchIndex(handle);
            RTreeNode node = GetNode(nodeNo);
            if (node != null)
                return node.GetBranchRect(nBranchIndex);
            else
                return new Rect();
        }

        /// <summary>
        /// 取得所有结点的编号
        /// </summary>
        /// <returns></returns>
        internal List<int> GetAllBlocksNo()
        {
            // Returns 1..Count, including numbers whose slot is null after loading.
            List<int> nodeNos = new List<int>();
            int count = _nodes.Count;
            for (int i = 0; i < count; i++)
            {
                nodeNos.Add(i + 1);
            }
            return nodeNos;
        }

        /// <summary>
        /// 取得所有叶子结点的编号
        /// </summary>
        /// <returns></returns>
        internal List<int> GetAllLeafBlocksNo()
        {
            List<int> leafNos = new List<int>();
            int count = _nodes.Count;
            leafNos.Clear();
            for (int i = 0; i < count; i++)
            {

                RTreeNode node = GetNode(i + 1);
                if (node != null)
                {
                    // Only level-0 nodes are leaves; null slots are skipped.
                    if (node.Level == 0)
                    {
                        leafNos.Add(i + 1);
                    }
                }
            }
            return leafNos;
        }

        /// <summary>
        /// 取得指定Block包含的节点
        /// </summary>
        /// <param name="lBlockNo"></param>
        /// <returns></returns>
        internal List<int> GetNoInBlcok(int lBlockNo)
        {
            List<int> noInBlock = new List<int>();
            RTreeNode node = GetNode(lBlockNo);
            // An unknown block number gives an empty list; otherwise the child value of each of
            // the first Count slots is returned.
            if (node == null)
            {
                return noInBlock;
            }
            for (int j = 0; j < node.Count; j++)
            {
                noInBlock.Add(node.GetBranchChild(j));
            }
            return noInBlock;
        }

        internal List<RTreeNode> GetAllNonLeafNodes()
        {
            List<RTreeNode> nonLeafNodes = new List<RTreeNode>();
            int count = _nodes.Count;
            nonLeafNodes.Clear();
            // With a single node, the root is returned even though it is a leaf.
            if (count == 1)
            {
                nonLeafNodes.Add(this.GetRoot());
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    RTreeNode node = GetNode(i + 1);
                    if (node != null)
                    {
                        if (node.Level > 0)
                        {
                            nonLeafNodes.Add(node);
                        }
                    }
                }

            }
            return nonLeafNodes;
        }

        /// <summary>
        /// 从指定的根结点开始检索空间上与特定的空间范围相关的结点
        /// </summary>
        /// <param name="node">根结点</param>
        /// <param name="rect">在该空间范围内进行检索</param>
        /// <param name="results">保存检索结果的列表</param>
        internal void Search(RTreeNode node, Rect rect, List<int> results)
        {
            // Above the leaf level, the search recurses into each child whose branch rectangle
            // meets rect; a branch whose child number does not resolve is skipped.
            if (node.Level > 0)
            {
                for (int i = 0; i < node.Count; i++)
                {
                    RTreeNode childNode = this.GetNode(node.GetBranchChild(i));
                    if (childNode != null)
                    {
                        if (rect.IntersectsWith(node.GetBranchRect(i)))
                            Search(childNode, rect, results);
                    }
                }
                return;
            }

            // At a leaf, branch children are stored ids; only positive ids whose rectangle
            // intersects are added, in slot order, and results is appended to, not cleared.
            for (int i = 0; i < node.Count; i++)
            {
                if (node.GetBranchChild(i) > 0)
                    if (rect.IntersectsWith(node.GetBranchRect(i)))
                        results.Add(node.GetBranchChild(i));
            }
        }

        internal void SearchLeafNode(RTreeNode node, Rect rect, List<int> results)
        {
            // Collects leaf node numbers instead of ids. At level 1 it tests each child leaf's
            // Bounds rather than the branch rectangle, and when called directly on a leaf it tests
            // that leaf's own Bounds.
            if (node.Level > 1)
            {
                for (int i = 0; i < node.Count; i++)
                {
                    RTreeNode childNode = this.GetNode(node.GetBranchChild(i));
                    if (childNode != null)
                    {
                        if (rect.IntersectsWith(node.GetBranchRect(i)))
                            SearchLeafNode(childNode, rect, results);
                    }
                }
            }
            else if (node.Level == 1)
            {
                for (int i = 0; i < node.Count; i++)
                {
                    RTreeNode childNode = this.GetNode(node.GetBranchChild(i));
                    if (childNode != null)
                    {
                        if (rect.IntersectsWith(childNode.Bounds))
                            results.Add(childNode.No);
                    }
                }
            }
            else
            {
                if (rect.IntersectsWith(node.Bounds))
                    results.Add(node.No);
            }
        }
        #endregion

        #region 内部方法
        internal int AddNode(int level)
        {
            // The node's branch capacity is fixed here from the given level.
            RTreeNode node = new RTreeNode(this, level);
            this._nodes.Add(node);
            // Numbering with the new list length keeps No equal to index + 1, which GetNode relies
            // on.
            node.No = this._nodes.Count;
            return node.No;
        }


        internal bool ClearInsertMapping()
        {
            this._hashNo2StoreInsert.Clear();
            return true;
        }


        internal Hashtable<int, int> GetInsertMapping()
        {
            return _hashNo2StoreInsert;
        }

        internal bool AddGeometryToPackage(int geometryNo, int nodeNo, int branchIndex)
        {
            // Packs node number and branch slot into one handle with RTreeHandle and records it
            // under the geometry number; Delete and GetBranchRect decode such handles.
            int handle = RTreeHandle.FormHandle(nodeNo, branchIndex);
            this._hashNo2StoreInsert[geometryNo] = handle;
            //	把对象放到HashTable里面 
            return true;
        }



        internal bool RemoveGeometryFromPackage(int nPackageNo, int nGeometryNo)
        {
            return true;
        }


        #region 插入节点

        private int InsertInner(Rect rect, int tid, RTreeNode nodeDest, ref int newNodeNo, int level, ISphericalVolume sphericalVolume)
        {
            // Returns 0 when the subtree absorbed the branch, and 1 when nodeDest split, with
            // newNodeNo set to the new sibling. It descends while the node is above the target
            // level; at the target level it stores rect with tid as child, and below that level it
            // inserts nothing and returns 0.
            Branch branch = new Branch();
            newNodeNo = 0;
            if (nodeDest.Level > level)
            {
                int index;
                index = nodeDest.PickBranch(rect, sphericalVolume);
                RTreeNode child = GetNode(nodeDest.GetBranchChild(index));
                if (InsertInner(rect, tid, child, ref newNodeNo, level, sphericalVolume) == 0)
                {
                    // No split below, so the chosen branch only widens to cover rect;
                    // SetBranchRect also copies that rectangle to the child's bounds.
                    nodeDest.SetBranchRect(index, Rect.Union(rect, nodeDest.GetBranchRect(index)));
                    return 0;
                }

                // The child split and lost branches, so its rectangle is recomputed rather than
                // unioned. The new sibling is then added here, which can split this node too and
                // pass its own new node number up.
                nodeDest.SetBranchRect(index, child.CalcRange());
                branch.Child = newNodeNo;
                RTreeNode newNodeDest = GetNode(newNodeNo);
                branch.Rect = newNodeDest.CalcRange();
                return nodeDest.AddBranch(branch, ref newNodeNo);
            }
            else if (nodeDest.Level == level)
            {
                branch.Rect = rect;
                branch.Child = tid;
                return nodeDest.AddBranch(branch, ref newNodeNo);
            }
            return 0;
        }

        /// <summary>
        /// 按指定的级别插入节点-(包括中间结点)
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="tid"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        internal int Insert(Rect rect, int tid, int level)
        {
            Branch branch = new Branch();
            int ret, newNode, newRootNodeNo, newNodeNo;
            RTreeNode newRootNode;
            RTreeNode newNodeDest;
            ISphericalVolume sphericalVolume;

            // An empty root means nothing is indexed yet, so the extent is replaced rather than
            // unioned with the default zero-size Rect, which would pull in the origin.
            if (_rootNode.Count <= 0)
            {
                _range = rect;
            }
            else
            {
                Rect temp = Rect.Union(_range, rect);
                _range = temp;
            }

            newNode = 0;
            newNodeNo = 0;
            sphericalVolume = new SphericalVolume();
            // On a root split, a new root one level higher gets two branches, the old root and the
            // sibling from the split, and AddBranch sets their Father and BranchIndex; 1 is
            // returned in that case, else 0.
            if (InsertInner(rect, tid, _rootNode, ref newNode, level, sphericalVolume) != 0)	/* Root split */
            {
                newRootNodeNo = AddNode(_rootNode.Level + 1);
                newRootNode = GetNode(newRootNodeNo);
                branch.Rect = _rootNode.CalcRange();
                branch.Child = _rootNode.No;
                newRootNode.AddBranch(branch, ref newNodeNo);
                newNodeDest = GetNode(newNode);
                branch.Rect = newNodeDest.CalcRange();
                branch.Child = newNode;
                newRootNode.AddBranch(branch, ref newNodeNo);

                this._rootNode = GetNode(newRootNodeNo);

                ret = 1;
            }
            else
            {
                ret = 0;
            }
            return ret;
        }
        #endregion

        #region 删除结点

        internal bool Delete(int handleDel)
        {
            RTreeNode node, father;
            int nodeNo = RTreeHandle.GetNodeNo(handleDel);
            int index = RTreeHandle.GetBranchIndex(handleDel);
            // Removes the branch named by the handle. A non-leaf branch is removed only when its
            // child node is empty; otherwise nothing changes and false is returned.
            node = GetNode(nodeNo);
            Rect rcOld = node.GetBranchRect(index);
            if (node.Level == 0)
            {
                node.DisconnectBranch(index);
            }
            else
            {
                RTreeNode child = GetNode(node.GetBranchChild(index));
                if (child != null && child.Count == 0)
                    node.DisconnectBranch(index);
                else
                    return false;
            }
            // An emptied node is removed from its father by deleting its own branch there. This
            // can empty the father and repeat up the tree. The root has no father node and stays
            // in place, empty.
            if (node.Count == 0)
            {
                if (GetNode(node.Father) != null)
                {
                    int handle = RTreeHandle.FormHandle(node.Father, node.BranchIndex);
                    Delete(handle);
                }
                return true;
            }
            // Bounds are recomputed only when the stored bounds do not contain the removed
            // rectangle; the new bounds are then pushed up through UpdateBranchRectUpward.
            if (!node.Bounds.Contains(rcOld))
            {
                node.UpdateBounds();
                father = GetNode(node.Father);
                if (father != null)
                {
                    father.UpdateBranchRectUpward(node.BranchIndex, node.Bounds);
                }
            }
            return true;
        }
        #endregion
        #region 持久化

        internal void LoadFromStream(Stream stream)
        {
            // Reads the range, root number, node count and then each node, in the order
            // SaveToStream writes them. Each node's capacity comes from GetBranchCount, so the
            // configuration is loaded first.
            GeoBinaryReader reader = new GeoBinaryReader(stream);
            this._range = reader.ReadRect();
            int rootNo = reader.ReadInt32();
            int count = reader.ReadInt32();
            this._nodes = new List<RTreeNode>();
            for (int i = 0; i < count; i++)
            {
                RTreeNode node = new RTreeNode(this, 0);
                node.LoadFromBinary(reader);
                // A node read back with No 0 was written for a null slot; storing null keeps later
                // node numbers at their positions.
                if (node.No == 0)
                    this._nodes.Add(null);
                else
                    this._nodes.Add(node);
            }
            this._rootNode = this.GetNode(rootNo);
        }

        internal void SaveToStream(Stream stream)
        {
            GeoBinaryWriter writer = new GeoBinaryWriter(stream);
            writer.Write(this._range);
            writer.Write(this._rootNode.No);
            writer.Write(this._nodes.Count);
            // Null slots are written as this blank node, whose No is 0, so the node count and
            // numbering survive a round trip.
            RTreeNode nullNode = new RTreeNode(this, 0);
            for (int i = 0; i < this._nodes.Count; i++)
            {
                RTreeNode node = this._nodes[i];
                if (node != null)
                    node.SaveToBinary(writer);
                else
                    nullNode.SaveToBinary(writer);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
