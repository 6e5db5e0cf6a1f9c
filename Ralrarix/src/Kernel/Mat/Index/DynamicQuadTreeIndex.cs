/*
 * Keeps a spatial index whose extent grows to fit the data added to it. Every accepted entry goes
 * into _allEntries. The first entry fixes _bounds and later entries widen it. Once an entry falls
 * outside the bounds while more than _maxBlockCapacity entries are stored, the root block is
 * rebuilt over a tripled extent from the full list. Until a root block exists, Select scans
 * _allEntries directly; after that it uses the inherited block search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ralrarix.Kernel.Mat.Index
{
    /// <summary>
    /// 四叉树动态索引
    /// 四叉树动态索引中主索引范围由加入的数据的范围自动设置
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DynamicQuadTreeIndex<T> : QuadTreeIndex<T>
        where T : IQuadTreeIndexable
    {
        /// <summary>
        /// Rect is a value type, so calling Union on this field widens it in place. It holds a real
        /// extent only after the first entry sets _isBoundsInited.
        /// </summary>
        private Rect _bounds = Rect.Empty;
        /// <summary>
        /// Master list in insertion order. Each root rebuild replays it, and Select scans it while
        /// no root block exists.
        /// </summary>
        private List<T> _allEntries = new List<T>();
        private bool _isBoundsInited = false;//是否根节点边界已经初始化
        private int _maxBlockCapacity;
        private const int _maxDepth = 24;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="maxBlockCapacity"> 每个分块最大容量</param>
        public DynamicQuadTreeIndex(int maxBlockCapacity = 64)
        {
            _maxBlockCapacity = maxBlockCapacity;
        }

        /// <summary>
        /// 加入数据实体
        /// </summary>
        /// <param name="entry"></param>
        public override void Add(T entry)
        {
            if (entry == null)
                return;

            // The bounds check, and any rebuild from _allEntries, runs before the entry joins that
            // list, so a rebuild does not index it twice. The Add just below then places it in the
            // new root.
            CheckRootExpand(entry);

            // The root block stays null until the first rebuild, so early entries live only in
            // _allEntries.
            if (_rootBlock != null)
                _rootBlock.Add(entry);

            _allEntries.Add(entry);

        }


        /// <summary>
        /// 加入数据的数组
        /// </summary>
        /// <param name="entries"></param>
        public override void AddArray(List<T> entries)
        {
            foreach (T entry in entries)
                Add(entry);
        }

        #region 扩大跟节点边界

        private void CheckRootExpand(T entry)
        {
            var entryBounds = entry.Bounds;
            if (!_isBoundsInited)
            {
                //如果是第一包进来的数据就直接用这个包的包围盒了
                _bounds = entryBounds;
                _isBoundsInited = true;
                return;
            }

            // For axis-aligned rectangles, having both the top-left and bottom-right corners
            // inside means the whole rectangle is inside.
            if (!_bounds.Contains(new Point(entryBounds.X, entryBounds.Y))
                || !_bounds.Contains(new Point(entryBounds.Right, entryBounds.Bottom)))
            {
                //发现新加入包的包围盒不在当前包围盒范围内
                //那么就扩大跟节点
                _bounds.Union(entryBounds);
                // Only the bounds widen while no more than _maxBlockCapacity entries are stored.
                // With a capacity of 64, an outside 65th entry (64 stored) only widens the bounds,
                // and an outside 66th entry (65 stored) triggers the rebuild.
                if (_allEntries.Count > _maxBlockCapacity)
                {
                    ExpandRootBlock();
                }
            }

        }
        /// <summary>
        /// 扩大根节点
        /// </summary>
        private void ExpandRootBlock()
        {
            // Adds one full width and height on every side, so the old area stays centred: bounds
            // (0,0,10,10) become (-10,-10,30,30).
            Rect newExpendBounds = new Rect(_bounds.X - _bounds.Width, _bounds.Y - _bounds.Height, _bounds.Width * 3, _bounds.Height * 3);

            _bounds = newExpendBounds;

            _rootBlock = new QuadTreeIndexBlock<T>(this,
                new Point(_bounds.X, _bounds.Y),
                new Point(_bounds.Right, _bounds.Bottom),
                _maxBlockCapacity, 0, _maxDepth);
            //然后加入所有的实体
            _rootBlock.AddArray(_allEntries);
        }

        #endregion

        #region 查询

        /// <summary>
        /// 选择制定范围的实体
        /// </summary>
        /// <param name="range">范围</param>
        public override List<T> Select(Rect range)
        {
            if (_rootBlock != null)
                return base.Select(range);

            return SelectRootEnties(range);
        }

        /// <summary>
        /// 如果根节点为null
        /// 那么查询就遍历所有的数据实体
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private List<T> SelectRootEnties(Rect range)
        {
            // The set merges an entry stored more than once into a single result, and the returned
            // list does not follow insertion order.
            HashSet<T> hashSet = new HashSet<T>();
            foreach (T entry in _allEntries)
            {
                if (Math2.RectIntersects(range, entry.Bounds))
                {
                    hashSet.Add(entry);
                }
            }

            return new List<T>(hashSet);
        }

        #endregion
    }//class DynamicQuadTreeIndex
}
