/*
 * Holds one R-tree node: a fixed-size array of branches, each a child number with a rectangle,
 * plus bounds, level, data size and the father slot that points here. AddBranch fills the first
 * empty slot. When the node is full, or a leaf is over the index's data-size limit, SplitNode
 * buffers all branches plus the new one, partitions them with MethodSimple or MethodZero through
 * PartitionVars, keeps group 0 and moves group 1 to a new node from the owning RTreeIndex. Branch
 * choice and seeds use an ISphericalVolume measure, and mutators such as AddBranch, SetBranchRect
 * and ClearBranch set a modified flag.
 */
using System;
using System.Linq;
using System.Windows;
using Ralrarix.Kernel.Storage;
using System.IO;

namespace Ralrarix.GeoData.Storage.RTree
{
    /// <summary>
    /// R树节点结构
    /// </summary>
    public class RTreeNode
    {

        #region   成员变量声明
        /// <summary>
        /// Assigned by RTreeIndex.AddNode or read from a stream; 0 marks a blank node in a saved
        /// node list.
        /// </summary>
        private int _no;                   // 节点编号
        /// <summary>
        /// Number of occupied slots; a slot is empty when its Child equals RTreeConst.NullNo.
        /// </summary>
        private int _count;                // 节点分支个数
        private int _level;                // 节点级别
        /// <summary>
        /// Kept equal to the parent's branch rectangle by SetBranchRect; a default Rect while the
        /// node is empty.
        /// </summary>
        private Rect _range;                // 节点的MBR
        /// <summary>
        /// Changed through ModifyDataSize, reset by ClearBranch and carried over a split by
        /// SplitNode; AddBranch compares it with the index's maximum node size for leaves.
        /// </summary>
        private int _dataSize;             // 节点中存储的数据对象大小之和

        private Branch[] _branch;              // 指向子分支对象数据的引用
        /// <summary>
        /// Number of the father node, 0 until a parent's AddBranch stores this node.
        /// </summary>
        internal int Father;              // 条目的父节点
        /// <summary>
        /// Slot in the father that points here, -1 until the father's AddBranch sets it.
        /// </summary>
        internal int BranchIndex;         // 该子树的分支号

        bool _isModified;          // 该节点是否被修改

        private RTreeIndex _index;           // 该节点所属的空间索引
        /// <summary>
        /// Set from the level when the node is created or loaded; later level changes do not
        /// resize _branch.
        /// </summary>
        private int _maxkids;               // 允许的最大分支总和

        #endregion

        #region         属性区

        /// <summary>
        /// 取得和设置本节点的编号
        /// </summary>
        public int No
        {
            get { return _no; }
            set { _no = value; SetModified(); }
        }

        /// <summary>
        /// 取得本节点的父节点编号
        /// </summary>
        public int FatherNo
        {
            get { return this.Father; }
        }
        /// <summary>
        /// 取得本节点的分支数
        /// </summary>
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// 取得和设置本节点所在的级别,最底层为０,上层依次加１
        /// </summary>
        public int Level
        {
            get { return _level; }
            set { _level = value; SetModified(); }
        }

        /// <summary>
        /// 取得节点的边界矩形
        /// </summary>
        public Rect Bounds
        {
            get { return _range; }
        }

        /// <summary>
        /// 取得节点中所存储的矢量对象数据大小
        /// </summary>
        public int DataSize
        {
            get { return _dataSize; }
        }

        /// <summary>
        /// 改变节点中数据的大小
        /// </summary>
        /// <param name="changedSize">节点中数据大小的改变量</param>
        public void ModifyDataSize(int changedSize)
        {
            // The change is signed, so a negative value shrinks the stored size.
            _dataSize += changedSize;
            this.SetModified();
        }
        /// <summary>
        /// 取得该节点中数据是否已经修改过
        /// </summary>
        public bool IsModified
        {
            get { return this._isModified; }
        }

        /// <summary>
        /// 清除本节点的修改状态
        /// </summary>
        public void ClearModifiedTag()
        {
            this._isModified = false;
        }
        #endregion

        #region 方法区
        private void SetModified()
        {
            this._isModified = true;
        }

        /// <summary>
        /// 取得当前节点已经存储的分支数
        /// </summary>
        /// <returns></returns>
        public int GetBranchCount()
        {
            return this._count;
        }
        /// <summary>
        /// 取得当前节点指定位置的分支的孩子结点编号
        /// </summary>
        /// <param name="branchIndex">分支的位置</param>
        /// <returns></returns>
        public int GetBranchChild(int branchIndex)
        {
            return _branch[branchIndex].Child;
        }

        /// <summary>
        /// 取得当前节点指定位置的分支的空间范围
        /// </summary>
        /// <param name="branchIndex">分支的位置</param>
        /// <returns></returns>
        public Rect GetBranchRect(int branchIndex)
        {
            return _branch[branchIndex].Rect;
        }


        /// <summary>
        /// 替换当前节点的所有分支
        /// </summary>
        /// <param name="branches">新的分支集合</param>
        public void ReplaceBranch(Branch[] branches)
        {
            if (branches == null)
                return;
            // Count becomes the array length, so every slot is taken as occupied; the array also
            // becomes the capacity, while _maxkids is left unchanged.
            this._count = branches.Length;
            this._branch = branches;
        }
        #endregion

        #region 内部方法
        internal RTreeNode(RTreeIndex index, int level)
        {
            _index = index;
            _count = 0;
            _level = level;
            _dataSize = 0;
            this.Father = 0;
            this.BranchIndex = -1;
            // The capacity comes from the level passed in. Nodes created for loading use level 0,
            // and LoadFromBinary then sets the capacity of the loaded level.
            _maxkids = _index.GetBranchCount(_level);
            // A default Rect marks an empty node; AddBranch replaces it with the first branch's
            // rectangle instead of unioning.
            _range = new Rect();
            _branch = new Branch[_maxkids];
        }

        internal void ClearBranch()
        {
            // Empties the node into a fresh array sized for its current level. SplitNode calls
            // this before reloading group 0, so it restores the data size afterwards.
            _count = 0;
            _range = new Rect();
            _branch = new Branch[_index.GetBranchCount(this._level)];
            _dataSize = 0;
            this.SetModified();
        }

        internal void SetBranchRect(int i, Rect rcRange)
        {
            this._branch[i].Rect = rcRange;
            // For a non-leaf, the child node's bounds are set to the same rectangle, keeping
            // branch and child in step.
            if (this._level > 0)
            {
                RTreeNode node = this._index.GetNode(this._branch[i].Child);
                node._range = rcRange;
            }
            this.SetModified();
        }

        // Fix up the branch Rectangle to the union
        //of child nodes Rect.
        internal void UpdateBranchRectUpward(int i, Rect rcRange)
        {
            // Sets the branch rectangle. Only when that rectangle reaches outside this node's
            // bounds are the bounds recomputed and the step repeated at the father. The walk stops
            // at the first node that already covers the change, or at the root.
            this._branch[i].Rect = rcRange;
            if (!this._range.Contains(rcRange))
            {
                this._range = this.CalcRange();
                RTreeNode node = this._index.GetNode(this.Father);
                if (node != null)
                    node.UpdateBranchRectUpward(this.BranchIndex, this._range);
            }
            this.SetModified();
        }

        // 修改过后的ＦｉｘＵｐ方法,参考最新Rtree的代码进行修改的
        internal void UpdateBounds()
        {
            _range = CalcRange();
            this.SetModified();
        }

        /// <summary>
        ///根据节点的子树的范围计算征节点的MBR 
        /// </summary>
        /// <returns>计算得到的节点的MBR</returns>
        internal Rect CalcRange()
        {
            int i;
            bool bFirst = true;
            Rect rc = new Rect();

            for (i = 0; i < this._count; ++i)
            {
                if (this._branch[i].Child != RTreeConst.NullNo)
                {
                    // The first occupied rectangle is assigned rather than unioned with the
                    // default Rect, since a union with that zero-size rectangle at the origin
                    // would stretch the result to the origin; with no occupied slot, the default
                    // Rect is returned.
                    if (bFirst)
                    {
                        rc = this._branch[i].Rect;
                        bFirst = false;
                    }
                    else
                    {
                        rc = Rect.Union(rc, this._branch[i].Rect);
                    }
                }
            }
            return rc;
        }
        /// <summary>
        /// 向插入节点是,从现有的孩子分支中挑选活合插入到指定矩形的区域,参考最新的代码对该方法进行了修改
        /// </summary>
        /// <param name="rect">对象的大小</param>
        /// <param name="sphericalVolume">体积计算方式</param>
        /// <returns>挑选出的适合插入儿子分支的编号</returns>
        internal int PickBranch(Rect rect, ISphericalVolume sphericalVolume)
        {
            // Chooses the occupied slot whose rectangle grows least in volume when rect is added,
            // and on equal growth the one with the smaller current volume. A slot that already
            // contains rect has growth 0 and beats any slot that must grow.
            Rect rcTemp;
            int i;
            bool bFirst = true;
            double area;
            double increase;
            double minincr = -1.0f;
            double minarea = 0.0f;
            int nLeastExpansion = 0;
            Rect rcSpace = new Rect();

            for (i = 0; i < this._count; i++)
            {
                if (this._branch[i].Child != RTreeConst.NullNo)
                {
                    rcTemp = this._branch[i].Rect;
                    area = sphericalVolume.Calculate(rcTemp);
                    rcSpace = Rect.Union(rect, rcTemp);
                    increase = sphericalVolume.Calculate(rcSpace) - area;
                    // The first occupied slot is always taken as the starting choice, whatever its
                    // growth.
                    if (increase < minincr | bFirst)
                    {
                        nLeastExpansion = i;
                        minarea = area;
                        minincr = increase;
                        bFirst = false;
                    }
                    else if (increase == minincr && area < minarea)
                    {
                        nLeastExpansion = i;
                        minarea = area;
                        minincr = increase;
                    }
                }
            }
            return nLeastExpansion;
        }
        #region 节点-节点合并分裂分支
        /// <summary>
        /// 向节点添加分支，节点已满时进行分裂
        /// </summary>
        /// <param name="b">新分支</param>
        /// <param name="newNodeNo">新结点号</param>
        /// <returns>未分裂返回0，发生分裂返回1</returns>
        internal int AddBranch(Branch b, ref int newNodeNo)
        {
            int i;
            SetModified();
            // Bounds grow before the room check, so a split receives a range that already includes
            // b.
            if (this._count <= 0)
            {
                this._range = b.Rect;
            }
            else
            {
                _range = Rect.Union(_range, b.Rect);
            }
            if (_level == 0)
            {
                // A leaf with a free slot takes the branch when the size limit is off, the data
                // size is under the limit, or it has fewer than 4 branches. Example with limit
                // 65536: data size 70000 with 10 branches splits although slots remain, while data
                // size 70000 with 3 branches still takes it.
                if (_index.IsIgnoreNodeSize || _dataSize < _index.GetMaxNodeSize() || this._count < 4)
                {
                    if (_count < _maxkids)				/* space in leaf */
                    {
                        // The scan starts at 0, so a slot freed below _count by
                        // DisconnectBranch is reused too.
                        for (i = 0; i < _maxkids; i++)
                        {
                            if (_branch[i].Child == RTreeConst.NullNo)
                            {
                                _branch[i] = b;
                                _count++;
                                if (_level == 0)
                                    _index.AddGeometryToPackage(b.Child, _no, i);
                                break;
                            }
                        }
                        return 0;
                    }
                }
                SplitNode(this._range, b, ref newNodeNo);
                return 1;
            }
            /* space in nonleaf */
            if (_count < _maxkids)
            {
                for (i = 0; i < _maxkids; i++)
                {
                    if (_branch[i].Child == RTreeConst.NullNo)
                    {
                        _branch[i] = b;
                        _count++;
                        RTreeNode childNode = this._index.GetNode(b.Child);
                        // The parent link lets Delete and UpdateBranchRectUpward find the slot in
                        // this node that points at the child.
                        childNode.Father = this._no;
                        childNode.BranchIndex = i;
                        break;
                    }
                }
                return 0;
            }
            SplitNode(this._range, b, ref newNodeNo);
            return 1;
        }

        /// <summary>
        /// 断开指定位置的分支
        /// </summary>
        /// <param name="i">分支的位置</param>
        internal void DisconnectBranch(int i)
        {
            SetModified();
            // Only the child is cleared; the slot's rectangle is ignored from then on because
            // CalcRange and PickBranch skip NullNo children, and AddBranch can reuse the slot.
            this._branch[i].Child = RTreeConst.NullNo;
            this._count--;
        }

        #region 分支分配
        internal void GetBranches(BranchBuf branchBuf, Branch b, ISphericalVolume sphericalVolume)
        {
            int i;
            int count = Math.Min(this._count, _maxkids); //如果现有分支占满，则原有分支+1
            for (i = 0; i < count; i++)
            {
                branchBuf.m_branch[i] = this._branch[i];
            }
            // The incoming branch goes right after the copied ones. With 256 slots full, entries
            // 0..255 are the old branches, 256 is b and BranchCount is 257, which the buffer's
            // extra slot allows.
            branchBuf.m_branch[count] = b;
            branchBuf.BranchCount = count + 1;

            Rect rcTemp = branchBuf.m_branch[0].Rect;

            /* Now find MBR of rcTemp */
            for (i = 1; i < count + 1; i++)
            {
                rcTemp = Rect.Union(rcTemp, branchBuf.m_branch[i].Rect);
            }
            // Volume of the box around all buffered branches; PickSeeds starts its worst waste
            // below its negation.
            branchBuf.CoverSplitArea = sphericalVolume.Calculate(rcTemp);
        }

        /// <summary>
        /// 设置聚类，分支分裂用
        /// </summary>
        /// <param name="i">分支的位置</param>
        /// <param name="group">分组编号</param>
        /// <param name="p">分支分布</param>
        /// <param name="branchBuf">分支缓冲区</param>
        /// <param name="sphericalVolume">体积计算方式</param>
        internal void Classify(int i, int group, PartitionVars p, BranchBuf branchBuf, ISphericalVolume sphericalVolume)
        {
            // Marks entry i as taken in the group and grows that group's cover. The group's first
            // entry replaces the default cover instead of being unioned with it, and the group's
            // volume is then recomputed.
            p.partition[i] = group;
            /* Take enroll in array */
            p.taken[i] = true;
            if (p.count[group] == 0)
            {
                p.cover[group] = branchBuf.m_branch[i].Rect;
            }
            else
            {
                p.cover[group] = Rect.Union(branchBuf.m_branch[i].Rect, p.cover[group]);
            }
            p.area[group] = sphericalVolume.Calculate(p.cover[group]);
            p.count[group]++;
        }

        /*
        * Pick two rects to be classified as initial seeds for each
        * of the two partition sets.
        */
        internal void PickSeeds(PartitionVars p, BranchBuf branchBuf, ISphericalVolume sphericalVolume)
        {
            int i, i2;
            int seed0 = 0;
            int seed1 = 0;
            double worst, waste;
            // Sized like the buffer, so every entry up to total has a volume.
            double[] area = new double[this._index.GetBranchCount(this._level) + 1];
            for (i = 0; i < p.total; i++)
            {
                area[i] = sphericalVolume.Calculate(branchBuf.m_branch[i].Rect);
            }
            // Replaces the minimum fill from PartitionVars with one based on the buffer size: 257
            // entries give 257/4+1 = 65.
            p.minfill = branchBuf.BranchCount / 4 + 1;

            // Starts below the negated cover volume, so overlapping pairs with negative waste can
            // still be chosen.
            worst = -branchBuf.CoverSplitArea - 1;
            for (i = 0; i < p.total - 1; i++)
            {
                // Every pair is compared once. The pair with the most waste (the union's volume
                // minus both volumes) becomes the two seeds, and on ties the first such pair is
                // kept.
                for (i2 = i + 1; i2 < p.total; i2++)
                {
                    Rect rcTemp = Rect.Union(branchBuf.m_branch[i].Rect, branchBuf.m_branch[i2].Rect);
                    waste = sphericalVolume.Calculate(rcTemp) - area[i] - area[i2];
                    if (waste > worst)
                    {
                        worst = waste;
                        seed0 = i;
                        seed1 = i2;
                    }
                }
            }
            this.Classify(seed0, 0, p, branchBuf, sphericalVolume);
            this.Classify(seed1, 1, p, branchBuf, sphericalVolume);
        }
        #endregion
        #region 子节点分配

        /// <summary>
        /// 按分组把分支载入两个结点
        /// </summary>
        internal void LoadNodes(RTreeNode n, RTreeNode q, PartitionVars p, BranchBuf branchBuf)
        {
            int i;
            // Only fills AddBranch's ref parameter; the value is not read afterwards.
            int nodeNo = 0;
            for (i = 0; i < p.total; i++)
            {
                if (p.partition[i] == 0)
                {
                    n.AddBranch(branchBuf.m_branch[i], ref nodeNo);
                }
                else if (p.partition[i] == 1)
                {
                    q.AddBranch(branchBuf.m_branch[i], ref nodeNo);
                }
            }
            // Bounds are recomputed from the branches just loaded.
            n._range = n.CalcRange();
            q._range = q.CalcRange();
        }
        #endregion

        /// <summary>
        /// 节点分裂
        /// </summary>
        /// <param name="p">分支分布</param>
        /// <param name="branchBuf">分支缓冲区</param>
        /// <param name="sphericalVolume">体积计算方式</param>
        /// <param name="bForce">是否强制分裂</param>
        /// <returns>是否成功</returns>
        internal bool MethodZero(PartitionVars p, BranchBuf branchBuf,
                                                   ISphericalVolume sphericalVolume, bool bForce)
        {
            int i;
            double biggestDiff;
            int groupTemp = 0, chosen = 0, betterGroup = 1;

            // Quadratic split: seeds first, then the unassigned entry with the strongest group
            // preference is assigned, one per pass.
            this.PickSeeds(p, branchBuf, sphericalVolume);

            Rect rcTemp1 = new Rect();
            Rect rcTemp2 = new Rect();
            // Stops when all entries are placed or a group has more than total - minfill entries;
            // with 257 entries and minfill 65, that is beyond 192.
            while (((p.count[0] + p.count[1]) < p.total) &&
                    (p.count[0] <= (p.total - p.minfill)) &&
                    (p.count[1] <= (p.total - p.minfill)))
            {
                biggestDiff = -1.0f;
                for (i = 0; i < p.total; i++)
                {
                    if (p.taken[i] == false)
                    {
                        rcTemp1 = branchBuf.m_branch[i].Rect;
                        rcTemp1 = Rect.Union(rcTemp1, p.cover[0]);
                        rcTemp2 = branchBuf.m_branch[i].Rect;
                        rcTemp2 = Rect.Union(rcTemp2, p.cover[1]);
                        double area0 = sphericalVolume.Calculate(rcTemp1) - p.area[0];
                        // area1 here is group 1's growth minus group 0's growth, so a positive
                        // diff means group 0 grows less and is preferred. Example: growths 5 and
                        // 12 give diff 7 for group 0, and growths 12 and 5 give -7, turned into 7
                        // for group 1.
                        double area1 = sphericalVolume.Calculate(rcTemp2) - p.area[1] - area0;
                        double diff = area1;

                        // Equal growth goes to the group with fewer entries, or to group 1 when
                        // the counts are equal.
                        if (diff == 0.0)
                        {
                            if (p.count[0] < p.count[1])
                            {
                                groupTemp = 0;
                            }
                            else
                            {
                                groupTemp = 1;
                            }
                        }
                        else if (diff > 0)
                        {
                            groupTemp = 0;
                        }
                        else
                        {
                            groupTemp = 1;
                            diff = -diff;
                        }
                        if (diff > biggestDiff)
                        {
                            biggestDiff = diff;
                            chosen = i;
                            betterGroup = groupTemp;
                        }
                        else if (diff == biggestDiff && p.count[groupTemp] < p.count[betterGroup])
                        {
                            chosen = i;
                            betterGroup = groupTemp;
                        }
                    }
                }
                Classify(chosen, betterGroup, p, branchBuf, sphericalVolume);
            }

            /* If one group too full, put remaining rects in the other */
            if ((p.count[0] + p.count[1]) < p.total)
            {
                // Without bForce the split is abandoned and false returned, so SplitNode can
                // retry; with it, the leftovers go to the group that is not full.
                if (!bForce)
                {
                    return false;
                }
                if (p.count[0] >= (p.total - p.minfill))
                {
                    groupTemp = 1;
                }
                else
                {
                    groupTemp = 0;
                }
                for (i = 0; i < p.total; i++)
                {
                    if (p.taken[i] == false)
                    {
                        Classify(i, groupTemp, p, branchBuf, sphericalVolume);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 按照简单分裂的方式进行节点分裂
        /// </summary>
        /// <param name="nodeRange">节点矩形范围</param>
        /// <param name="p">分支分布</param>
        /// <param name="branchBuf">分支缓冲区</param>
        /// <returns>分裂结果是否均衡</returns>
        internal bool MethodSimple(Rect nodeRange, PartitionVars p, BranchBuf branchBuf)
        {
            // Halves the node range along its longer side and keeps the left or top (Rect.Top)
            // half; every entry that intersects that half goes to group 0 and the rest to group 1.
            // Only partition is written, and LoadNodes reads nothing else.
            Rect spiltRect = new Rect();
            int i, groupTemp1, groupTemp2;
            groupTemp1 = 0;
            // The counters start at 0 and 1, so the group-1 count is one above its real size.
            // Example: 257 entries all intersecting give 257 against 1, and 257 > 8 × 1 rejects
            // the split.
            groupTemp2 = 1;
            //先得到分裂矩形
            if (nodeRange.Width > nodeRange.Height)
            {
                spiltRect = new Rect(nodeRange.Left, nodeRange.Top, nodeRange.Width / 2.0f, nodeRange.Height);
            }
            else
            {
                spiltRect = new Rect(nodeRange.Left, nodeRange.Top, nodeRange.Width, nodeRange.Height / 2.0f);
            }
            for (i = 0; i < branchBuf.BranchCount; i++)
            {
                if (branchBuf.m_branch != null)
                {
                    if (branchBuf.m_branch[i].Rect.IntersectsWith(spiltRect))
                    {
                        groupTemp1++;
                        p.partition[i] = 0;
                    }
                    else
                    {
                        groupTemp2++;
                        p.partition[i] = 1;
                    }
                }
            }
            float ratioThreshold = 8.0f;//分裂比例阈值
            // Rejects a split where one count exceeds 8 times the other; SplitNode then falls back
            // to MethodZero.
            if (groupTemp1 > ratioThreshold * groupTemp2 || groupTemp2 > ratioThreshold * groupTemp1)
                return false;
            return true;
        }

        /// <summary>
        /// 节点分支分裂
        /// </summary>
        /// <param name="nodeRange">节点的范围</param>
        /// <param name="b">分支信息</param>
        /// <param name="newNodeNo">新结点号</param>
        internal void SplitNode(Rect nodeRange, Branch b, ref int newNodeNo)
        {
            SetModified();
            int level = _level;
            // Saved because ClearBranch resets the data size and LoadNodes does not rebuild it.
            int dataSizeOld = _dataSize;

            ISphericalVolume sphericalVolume = new SphericalVolume();//球面

            BranchBuf branchBuf = new BranchBuf(this._index, this._level);
            this.GetBranches(branchBuf, b, sphericalVolume);
            PartitionVars p = new PartitionVars(this._index, this._level, branchBuf.BranchCount,
                                                                       this._index.GetMinNodeFill(_level));

            bool bResult = false;
            bool bReGetBranch = false;//是否重新读取分支
            // The simple split is tried only on leaves, and only when the index enables it.
            if (_index.IsSimpleSplit && this._level <= 0)
            {
                bResult = MethodSimple(nodeRange, p, branchBuf);
                bReGetBranch = true;
            }
            if (!bResult)
            {
                // MethodSimple has already written partition entries, so the buffer and partition
                // state are rebuilt before MethodZero.
                if (bReGetBranch)
                {
                    //简单分裂没能实现节点分裂，需要重新读取分支信息
                    branchBuf = new BranchBuf(this._index, this._level);
                    this.GetBranches(branchBuf, b, sphericalVolume);
                    p = new PartitionVars(this._index, this._level, branchBuf.BranchCount,
                                                               this._index.GetMinNodeFill(_level));
                }
                // The first try uses the half-diagonal volume without force. If a group overfills,
                // a second, forced run with plain area assigns every remaining entry.
                bResult = this.MethodZero(p, branchBuf, sphericalVolume, false);
                if (!bResult)
                {
                    ISphericalVolume sphericalVolumeExtra = new SphericalVolumeSimple();
                    branchBuf = new BranchBuf(this._index, this._level);
                    this.GetBranches(branchBuf, b, sphericalVolumeExtra);
                    p = new PartitionVars(this._index, this._level, branchBuf.BranchCount,
                                                               this._index.GetMinNodeFill(_level));
                    this.MethodZero(p, branchBuf, sphericalVolumeExtra, true);//按面积强制分裂
                }
            }
            // The new sibling is at the same level, and its number goes back to the caller through
            // newNodeNo.
            newNodeNo = _index.AddNode(level);
            RTreeNode n1 = this._index.GetNode(newNodeNo);
            this.ClearBranch();

            // Group 0 refills this node and group 1 the new one through AddBranch, so child Father
            // links and leaf handles follow the branches to their new slots.
            this.LoadNodes(this, n1, p, branchBuf);

            // The size recorded before the split stays on this node.
            _dataSize = dataSizeOld;
        }
        #endregion
        #endregion
        #region 持久化方法

        internal void LoadFromStream(Stream stream)
        {
            GeoBinaryReader reader = new GeoBinaryReader(stream);
            this.LoadFromBinary(reader);
        }

        internal void SaveToStream(Stream stream)
        {
            GeoBinaryWriter writer = new GeoBinaryWriter(stream);
            this.SaveToBinary(writer);
        }

        internal void LoadFromBinary(GeoBinaryReader reader)
        {
            // Fields are read in SaveToBinary's order. Capacity comes from the loaded level
            // through the index's current configuration, and the array is enlarged to count if
            // more branches were stored than that capacity.
            this._no = reader.ReadInt32();
            this._count = reader.ReadInt32();
            this._level = reader.ReadInt32();
            this._maxkids = _index.GetBranchCount(this._level);
            this._range = reader.ReadRect();
            this._dataSize = reader.ReadInt32();
            this.Father = reader.ReadInt32();
            this.BranchIndex = reader.ReadInt32();
            this._branch = new Branch[Math.Max(this._maxkids, this._count)];
            // Only the first count slots are read, matching what SaveToBinary writes.
            for (int i = 0; i < this._count; i++)
            {
                this._branch[i].Child = reader.ReadInt32();
                this._branch[i].Rect = reader.ReadRect();
            }
        }
        /// <summary>
        /// Layout: number, count, level, range, data size, father, branch index, then count pairs
        /// of child and rectangle.
        /// </summary>
        internal void SaveToBinary(GeoBinaryWriter writer)
        {
            writer.Write(this._no);
            writer.Write(this._count);
            writer.Write(this._level);
            writer.Write(this._range);
            writer.Write(this._dataSize);
            writer.Write(this.Father);
            writer.Write(this.BranchIndex);
            for (int i = 0; i < this._count; i++)
            {
                writer.Write(this._branch[i].Child);
                writer.Write(this._branch[i].Rect);
            }
        }
        #endregion
        #region 内部类

        // 辅助方法,参考Rtree代码添加
        internal class PartitionVars
        {
            // 由于同时操作两个节点的分支分裂,故需要增加分组.
            internal int[] partition;
            internal int total;               // 总分支数 
            internal int minfill;             // 节点的最小填充水平
            internal int[] count = new int[2];
            /// <summary>
            /// taken[i] marks entries already assigned by Classify; MethodZero considers only
            /// untaken entries.
            /// </summary>
            internal bool[] taken;
            internal Rect[] cover = new Rect[2];     // 覆盖分支的矩形区域
            internal double[] area = new double[2];     // 索覆盖的分支区域的面积

            internal PartitionVars(RTreeIndex index, int level, int maxrects, int minFill)
            {
                // Arrays are sized to the level's capacity plus one, matching BranchBuf. partition
                // starts at -1 for unassigned, and LoadNodes places only entries at 0 or 1;
                // minfill is set here from the capacity and replaced in PickSeeds.
                partition = new int[index.GetBranchCount(level) + 1];
                taken = new bool[index.GetBranchCount(level) + 1];
                this.count = new int[2];
                this.area = new double[2];
                this.cover = new Rect[2];
                for (int i = 0; i < cover.Length; i++)
                {
                    cover[i] = new Rect();
                }
                count[0] = count[1] = 0;
                cover[0] = cover[1] = new Rect();
                area[0] = area[1] = 0.0f;
                total = maxrects;
                this.minfill = index.GetBranchCount(level) / 4 + 1;
                for (int i = 0; i < index.GetBranchCount(level) + 1; i++)
                {
                    taken[i] = false;
                    partition[i] = -1;
                }
            }
        }

        internal class BranchBuf
        {
            internal Branch[] m_branch;//分支信息
            internal int BranchCount; //分支数量
            internal double CoverSplitArea; //所有分支覆盖范围的面积

            internal BranchBuf(RTreeIndex index, int level)
            {
                m_branch = new Branch[index.GetBranchCount(level) + 1]; // 需要分裂的分支+新增的1个分支
            }
        }
        #endregion
    }



    #region 类常量

    /// <summary>
    /// 定义类型的常量
    /// </summary>
    public class RTreeConst
    {
        /// <summary>
        /// 索引的数据是二维数据
        /// </summary>
        public const int Dimension = 2;

        /// <summary>
        /// 表示空结点
        /// </summary>
        public const int NullNo = 0;

        /// <summary>
        /// 单位维度球体积表
        /// </summary>
        private static double[] UnitSphereVolumes = new double[]{ 0.000000, 2.000000, 3.141593, 4.188790, 4.934802,
                                                                  5.263789, 5.167713, 4.724766, 4.058712, 3.298509,
                                                                  2.550164, 1.884104, 1.335263, 0.910629, 0.599265,
                                                                  0.381443, 0.235331, 0.140981, 0.082146, 0.046622,
                                                                  0.025807 };
        /// <summary>
        /// 取得单位维度球体积-(二维球体积)
        /// </summary>
        public static double UnitSphereVolume = UnitSphereVolumes[Dimension];
    }
    #endregion

    #region 球面误差处理接口

    /// <summary>
    /// 球面误差处理接口
    /// </summary>
    internal class SphericalVolume : ISphericalVolume
    {
        // 计算数据的球面值
        double ISphericalVolume.Calculate(Rect rect)
        {
            // Adds the squares of half the width and half the height, which is the squared
            // half-diagonal, raises its root to the power Dimension (2) and multiplies by
            // UnitSphereVolume. Example: a 4×2 rectangle gives 2² + 1² = 5, so the result is 5 ×
            // UnitSphereVolume; Rect.Empty gives 0.
            double sum = 0;
            if (rect.IsEmpty)
                return 0;
            double length = (rect.Right - rect.Left) / 2.0f;
            sum += length * length;
            length = (rect.Bottom - rect.Top) / 2.0f;
            sum += length * length;
            return (double)(Math.Pow(Math.Sqrt(sum), RTreeConst.Dimension) * RTreeConst.UnitSphereVolume);
        }
    }

    internal class SphericalVolumeSimple : ISphericalVolume
    {
        // 计算数据的面积
        double ISphericalVolume.Calculate(Rect rect)
        {
            if (rect.IsEmpty)
                return 0;
            // Plain width × height, so a 4×2 rectangle gives 8; SplitNode uses it for the forced
            // retry.
            return Math.Abs(rect.Left-rect.Right)*Math.Abs(rect.Top-rect.Bottom);
        }
    }
    #endregion

}
