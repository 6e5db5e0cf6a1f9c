/*
 * Stores a position on a polyline as a segment Index, a Ratio within that segment and the
 * resulting Point; the nested Comparer sorts such positions along the line.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 记录在线段上的点，点在线段上的位置（Index,点在第几段，Ratio相对自身Segment的位置）
    /// </summary>
    public class PointOnLine
    {
        public int Index;
        public double Ratio;
        public Point Point;

        public static PointOnLine Create(int index, double ratio, Point point)
        {
            return new PointOnLine
            {
                Index = index,
                Ratio = ratio,
                Point = point
            };
        }
        public class Comparer : IComparer<PointOnLine>
        {
            /// <summary>
            /// Orders by Index, then by Ratio within the same segment; both arguments must be
            /// non-null.
            /// </summary>
            public int Compare(PointOnLine x, PointOnLine y)
            {
                if (x.Index > y.Index)
                {
                    return 1;
                }
                if (x.Index < y.Index)
                {
                    return -1;
                }
                return x.Ratio.CompareTo(y.Ratio);
            }
        }

    }
}
