/*
 * Wraps one root QuadTreeIndexBlock and forwards counting, insertion and range queries to it. The
 * public constructor builds the root over a fixed world rectangle. The internal parameterless one
 * leaves _rootBlock null for a derived class to fill in, which DynamicQuadTreeIndex relies on
 * through its implicit base call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ralrarix.Kernel.Mat.Index
{
    /// <summary>
    /// 四叉树索引
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class QuadTreeIndex<T> where T : IQuadTreeIndexable
    {
        /// <summary>
        /// Internal so the dynamic index can replace it. Every member of this class dereferences
        /// it, so it must be set before Count, Add, AddArray or Select run here.
        /// </summary>
        internal QuadTreeIndexBlock<T> _rootBlock;

        internal QuadTreeIndex()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="worldMin"></param>
        /// <param name="worldMax"></param>
        /// <param name="maxBlockCapacity">叶子分块最大容量</param>
        /// <param name="maxDepth">最大深度</param>
        public QuadTreeIndex(
            Point worldMin,
            Point worldMax,
            int maxBlockCapacity = 64,
            int maxDepth = 6)
        {
            _rootBlock = new QuadTreeIndexBlock<T>(this,
                    worldMin, worldMax, maxBlockCapacity, 0, maxDepth);
        }

        public int Count
        {
            get
            {
                return _rootBlock.Count;
            }
        }

        #region 加入对象的方法

        public virtual void Add(T entry)
        {
            _rootBlock.Add(entry);
        }

        public virtual void AddArray(List<T> entries)
        {
            _rootBlock.AddArray(entries);
        }

        #endregion

        #region 加入提取实体的方法

        public virtual List<T> Select(Rect range)
        {
            HashSet<T> hashSet = new HashSet<T>();
            // Blocks write into one shared set, so an entry reported more than once appears only
            // once in the returned list.
            _rootBlock.Select(range, hashSet);

            return new List<T>(hashSet);
        }

        #endregion
    }
}
