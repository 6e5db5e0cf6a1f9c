/*
 * Static helpers that copy between List, array and HashSet, filter and merge lists through hash
 * lookups, and pick the smallest items by a comparer. Exclude and Union each build a HashSet from
 * one side, so every membership test is a hash lookup, and both keep the order of the first list.
 * ExcludeList simply forwards to Exclude. PickTopItems runs repeated selection passes and flags
 * each chosen index so that later passes skip it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 集合辅助类
    /// </summary>
    public class CollectionHelper
    {
        /// <summary>
        /// 列表转数组
        /// </summary>
        public static T[] ListToArray<T>(List<T> items)
        {
            // The array has exactly Count slots and is filled in list order, so an empty list
            // gives an empty array.
            T[] temp = new T[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                temp[i] = items[i];
            }
            return temp;
        }

        /// <summary>
        /// 列表转硬列表
        /// </summary>
        public static HashSet<T> ToHashSet<T>(List<T> items)
        {
            // Duplicates collapse under the default equality comparer, so [1, 2, 2] gives a set of
            // two items.
            HashSet<T> set = new HashSet<T>();
            foreach (T item in items)
            {
                set.Add(item);
            }
            return set;
        }

        /// <summary>
        /// 硬列表转列表
        /// </summary>
        public static List<T> ToList<T>(HashSet<T> hashSet)
        {
            // The list follows the set's enumeration order, which HashSet does not promise to
            // match insertion order.
            List<T> list = new List<T>();
            foreach (T item in hashSet)
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// 从当前列表中排除给定的对象
        /// </summary>
        public static List<T> ExcludeList<T>(List<T> items, List<T> excludes)
        {
            return Exclude(items, excludes);
        }

        /// <summary>
        /// 从当前列表中排除给定的对象
        /// </summary>
        public static List<T> Exclude<T>(List<T> items, IEnumerable<T> excludes)
        {
            if (excludes == null)
            {
                // A null exclusion list returns a copy of items, so callers can change the result
                // without touching the input.
                return new List<T>(items);
            }
            List<T> result = new List<T>();
            // Items that are not excluded are all kept, repeats included: items [a, b, a, c] with
            // excludes [b] give [a, a, c].
            HashSet<T> hash = new HashSet<T>(excludes);

            foreach (T item in items)
            {
                if (!hash.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// 求并集结果（元素不允许有重复）
        /// </summary>
        public static List<T> Union<T>(List<T> items1, List<T> items2)
        {
            List<T> result = new List<T>(items1);
            // set1 is built only from items1 and is not updated inside the loop, so each item of
            // items2 is tested against items1 alone; [1, 2] with [2, 3] gives [1, 2, 3].
            HashSet<T> set1 = ToHashSet(items1);
            foreach (T item in items2)
            {
                if (!set1.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// 从无序列表中按从小到大的规则找出最小的N个项
        /// </summary>
        public static List<T> PickTopItems<T>(List<T> items, IComparer<T> comparer, int max = 0)
        {
            #region

            // 如果是空，空列表返回
            if (items == null || items.Count <= 0)
            {
                // Null or empty input gives an empty list rather than null.
                return new List<T>();
            }
            // 新建返回值
            List<T> result = new List<T>();
            // 如果不筛选数量，全部找出来并排序返回
            if (max <= 0)
            {
                // A max of 0 or less means the whole list is sorted; the Math.Min cap means a max
                // of 10 on 4 items picks 4.
                max = items.Count;
            }
            // 计算排序数量，不能大于列表中的元素数量
            max = Math.Min(max, items.Count);

            // 是否已被选择的标志
            bool[] flags = new bool[items.Count];
            for (int i = 0; i < flags.Length; i++)
            {
                flags[i] = false;
            }

            // 找出每次最小而不在结果列表中的元素
            T t1 = items[0];
            // index holds the position of the current candidate t1, which starts as the first item
            // because nothing is flagged yet.
            int index = 0;
            // Each pass scans every unflagged item for the smallest, so the cost is about max ×
            // Count comparisons.
            for (int k = 0; k < max; k++)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (!flags[i])
                    {
                        T t2 = items[i];
                        // Strict greater-than keeps the earlier of equal items, so ties come out
                        // in list order. For ascending ints [3, 1, 2] with max 2: pass 1 moves
                        // from 3 to 1 at index 1, and pass 2 reseeds with 3 and moves to 2, giving
                        // [1, 2].
                        if (comparer.Compare(t1, t2) > 0)
                        {
                            t1 = t2;
                            index = i;
                        }
                    }
                }

                flags[index] = true;
                result.Add(t1);

                // The next pass is reseeded with the first unflagged item, so it compares only
                // against items not yet chosen; max ≤ Count guarantees one remains whenever
                // another pass runs.
                for (int i = 0; i < items.Count; i++)
                {
                    if (!flags[i])
                    {
                        t1 = items[i];
                        index = i;
                        break;
                    }
                }
            }
            // 返回结果
            return result;
            #endregion
        }
    }
}
