using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 贝塞尔曲线算法，由系列点集获取平滑曲线点集
    /// </summary>
    internal class Bezier
    {
        /// <summary>
        /// 计算拟合曲线
        /// </summary>
        /// <param name="controlPoints"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<Point> CalcBezeirPoints(Point[] controlPoints, int count)
        {
            var resultList = new List<Point>();

            // A count of 1 or less, or fewer than two control points, yields an empty list.
            if (count <= 1)
            {
                return resultList;
            }
            // 检查控制点数量
            if (controlPoints.Length < 2)
            {
                return resultList;
            }

            // 计算贝塞尔曲线上的点
            CalcOneBezierSegment(controlPoints, count, resultList);

            // 要加上last这点,否则画出的线条不能和终点重合!
            resultList.Add(controlPoints[controlPoints.Length - 1]);
            // The result holds count + 1 points: samples at u = i/count for i < count, then the
            // last control point for u = 1.
            return resultList;
        }

        /// <summary>
        /// 计算Bezeir线段
        /// </summary>
        /// <param name="controlPoints"></param>
        /// <param name="count"></param>
        /// <param name="resultPoints"></param>
        private static void CalcOneBezierSegment(Point[] controlPoints, int count, List<Point> resultPoints)
        {
            var pointCount = controlPoints.Length;

            for (var i = 0; i < count; i++)
            {
                // u never reaches 1; the point for u = 1 is the last control point, added by the
                // caller.
                var u = (double)i / (double)count;
                var pt = CalcOneBezierPoint(controlPoints, pointCount - 1, u);
                resultPoints.Add(pt);
            }
        }

        /// <summary>
        /// 计算一点
        /// </summary>
        /// <param name="points"></param>
        /// <param name="n"></param>
        /// <param name="mu"></param>
        /// <returns></returns>
        private static Point CalcOneBezierPoint(Point[] points, int n, double mu)
        {
            int k, kn, nn, nkn;
            double blend, muk, munk;

            var p = new Point(0, 0);

            muk = 1.0;
            // The Bernstein weight mu^k·(1-mu)^(n-k) is built step by step: munk starts at
            // (1-mu)^n and is recomputed as (1-mu)^(n-k) for each k.
            munk = Math.Pow(1 - mu, n);

            for (k = 0; k <= n; k++)
            {
                nn = n; // L - 1
                kn = k;
                nkn = n - k;
                blend = muk * munk;
                muk *= mu;
                munk = Math.Pow(1 - mu, n - k - 1);
                // This multiplies by n! while dividing by k! and (n-k)! in the same loop, so no
                // full factorial is formed. For n=2, k=1 it gives 2.
                while (nn >= 1)
                {
                    blend *= nn;
                    nn--;
                    if (kn > 1)
                    {
                        blend /= kn;
                        kn--;
                    }
                    if (nkn > 1)
                    {
                        blend /= nkn;
                        nkn--;
                    }
                }
                p.X += points[k].X * blend;

                p.Y += points[k].Y * blend;
            }
            return p;
        }
    }
}
