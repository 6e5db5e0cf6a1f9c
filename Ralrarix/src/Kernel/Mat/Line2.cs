/*
 * Intersects two plane segments given as raw coordinates by solving both parametric line equations
 * with a 2x2 determinant. The out parameters keep "the lines meet" apart from "the segments meet".
 * Math2.ContainsLine relies on this to tell crossings inside both segments from touches at their
 * ends.
 */
using System;
using System.Windows;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 平面线段计算
    /// </summary>
    public static class Line2
    {
        /// <summary>
        /// 两线段求交，同 MathTool.IntersectSegment 的参数算法，并给出两线段上的参数：
        /// 交点 = (x0,y0) + lambdaOnFirst * ((x1,y1) - (x0,y0)) = (x2,y2) + lambdaOnSecond * ((x3,y3) - (x2,y2))
        /// hit 表示两条直线相交(不平行)，此时 pt 和两个参数有效；返回值表示交点落在两条线段上(参数都在 [0,1])
        /// </summary>
        public static bool IntersectSegmentAdvance(double x0, double y0, double x1, double y1,
            double x2, double y2, double x3, double y3,
            out double lambdaOnFirst, out double lambdaOnSecond, out Point pt, out bool hit)
        {
            lambdaOnFirst = lambdaOnSecond = 0;
            pt = new Point();
            hit = false;

            double a1 = x1 - x0;
            double b1 = y1 - y0;
            double a2 = x3 - x2;
            double b2 = y3 - y2;
            double c = x0 - x2;
            double d = y0 - y2;
            // 平行或共线
            double divisor = a1 * b2 - a2 * b1;
            // The tolerance is absolute. Parallel and collinear inputs, overlapping ones included,
            // return false with hit false and every output left at zero.
            if (Math2.NearEqual(Math.Abs(divisor), 0, 1e-13))
            {
                return false;
            }

            // Example: (0,0)-(2,0) against (1,-1)-(1,1) gives divisor 4, T = 2/4 = 0.5 and U = 2/4
            // = 0.5, so pt = (1, 0).
            double T = (a2 * d - c * b2) / divisor;
            double U = (a1 * d - c * b1) / divisor;
            lambdaOnFirst = T;
            lambdaOnSecond = U;
            pt = new Point(x0 + T * a1, y0 + T * b1);
            hit = true;

            // The bounds are inclusive, so segments that meet only at an endpoint still return
            // true.
            return T >= 0 && T <= 1 && U >= 0 && U <= 1;
        }
    }
}
