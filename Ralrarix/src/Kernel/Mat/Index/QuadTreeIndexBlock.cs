/*
 * A node of a region quadtree over rectangles. Each block keeps entries in a list until that list
 * exceeds its capacity. Then, unless the block is at maximum depth, it splits into four equal
 * quadrant children, passes every held entry to each child it intersects and keeps none itself.
 * Entries are stored in every leaf they overlap, so one entry can sit in several blocks, and
 * Select gathers matches into a HashSet to collapse those repeats. _count tallies every Add that
 * reached the block, including those passed on to children.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace Ralrarix.Kernel.Mat.Index
{
    /// <summary>
    /// 四叉树索引-块类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class QuadTreeIndexBlock<T> where T:IQuadTreeIndexable
    {
        private QuadTreeIndex<T> _index;
        private List<QuadTreeIndexBlock<T>> _subBlocks;
        private List<T> _entries = new List<T>();
        private int _count;//本块所有记录个数,包括子块的

        private int _depth;
        private int _maxDepth;
        private int _capacity;
        private Rect _bounds;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="index"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="capacity"></param>
        /// <param name="depth"></param>
        /// <param name="maxDepth"></param>
        public QuadTreeIndexBlock(QuadTreeIndex<T> index, Point min, Point max, int capacity, int depth, int maxDepth)
        {
            _index = index;
            _capacity = capacity;
            _depth = depth;
            _maxDepth = maxDepth;
            // The WPF Rect built from two points spans whatever corners are given, so min and max
            // only need to be opposite corners.
            _bounds = new Rect(min, max);
        }

        /// <summary>
        /// 块容量
        /// </summary>
        public int Capacity
        {
            get { return _capacity; }
        }

        /// <summary>
        /// 范围
        /// </summary>
        public Rect Rect
        {
            get { return _bounds; }
        }

        /// <summary>
        /// 计数
        /// </summary>
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="entries"></param>
        public void AddArray(List<T> entries)
        {
            foreach (T entry in entries)
            {
                Add(entry);
            }
        }

        /// <summary>
        /// 添加一个(重复对象也被添加)
        /// </summary>
        /// <param name="entry"></param>
        public void Add(T entry)
        {
            // Entries outside the block are dropped without notice, which is how a parent can
            // offer an entry to all four children and only the overlapping ones keep it.
            if (!Math2.RectIntersects(entry.Bounds, _bounds)) return;

            // Counted before delegating, so an entry spanning two children adds one here and one
            // in each of those children.
            _count++;

            if (_subBlocks != null)
            {
                foreach (QuadTreeIndexBlock<T> block in _subBlocks)
                {
                    block.Add(entry);
                }
            }
            else
            {
                _entries.Add(entry);
                // Splitting needs both more than _capacity entries and a depth below _maxDepth;
                // with capacity 4 the fifth entry triggers it, while a leaf at maximum depth grows
                // without limit.
                if (_entries.Count > _capacity && _depth < _maxDepth)
                {
                    SplitBlocks();
                }
            }
        }

        /// <summary>
        /// 分拆成4个块
        /// </summary>
        private void SplitBlocks()
        {
            _subBlocks = new List<QuadTreeIndexBlock<T>>();
            // Halves are measured from Left and Top, with i stepping along X and j along Y; e.g.
            // bounds (0,0)-(100,100) give children [0,50]x[0,50], [0,50]x[50,100],
            // [50,100]x[0,50], [50,100]x[50,100] in that order.
            double width = _bounds.Width * 0.5;
            double height = _bounds.Height * 0.5;

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    var min = new Point(_bounds.Left+(width*i), _bounds.Top+(height*j));
                    var max = new Point(_bounds.Left+width*(i+1), _bounds.Top+height*(j+1));
                    var block = new QuadTreeIndexBlock<T>(_index, min, max, _capacity, _depth + 1, _maxDepth);
                    // Each child receives all current entries and keeps the ones it intersects,
                    // and a child can itself split here if more than capacity land in it.
                    block.AddArray(_entries);
                    _subBlocks.Add(block);
                }
            }

            // Cleared only after all four children are filled, since each of them reads this list.
            _entries.Clear();
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="range"></param>
        /// <param name="hashResult"></param>
        public void Select(Rect range, HashSet<T> hashResult)
        {
            // A block outside the query range is pruned together with its whole subtree.
            if (!Math2.RectIntersects(range, _bounds)) return;

            if (_subBlocks != null)
            {
                foreach (QuadTreeIndexBlock<T> block in _subBlocks)
                {
                    block.Select(range, hashResult);
                }
            }
            else
            {
                List<T> list = new List<T>();
                foreach (T entry in _entries)
                {
                    if (Math2.RectIntersects(range, entry.Bounds))
                    {
                        list.Add(entry);
                    }
                }
                // Entries held in several leaves collapse to one in the HashSet; matching is by
                // overlap, not containment.
                hashResult.UnionWith(list);
            }
        }

    }
}
