/*
 * Builds the outline of a tapered, curved arrow from a center polyline as one ordered list of
 * points. PrepareControlPoints walks the center line and, through CalcOnePairPoint, offsets each
 * center point to both sides, with the half width shrinking linearly from startWidth/2 to
 * endWidth/2 along the path length. CalcArrowPoints samples the upper and lower offset lists with
 * Math2.BezeirPoints and adds a three-point head at the last center point. It then appends the
 * lower side in reverse and a short curve around the start, so the points run once around the
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ralrarix.Kernel.Mat
{
    internal class Arrow
    {
        #region 算法1
        /// <summary>
        /// 路由算法2:计算箭头部分的绘制点集合
        /// </summary>
        /// <param name="centerPoints"></param>
        /// <param name="startWidth"></param>
        /// <param name="endWidth"></param>
        /// <returns></returns>
        public static List<Point> CalcArrowPoints(Point[] centerPoints, double startWidth, double endWidth)
        {
            var list = new List<Point>();
            // At least three center points are required; with fewer the result is an empty list.
            if (centerPoints.Length < 3)
            {
                return list;
            }
            var ptControlUp = new List<Point>();    //控制点
            var ptControlDown = new List<Point>();  //控制点
            var ptEnd = new List<Point>();  //控制点
            // Both lists are cleared first, then get five copies of one offset point per center
            // point, so each holds 5 × centerPoints.Length entries.
            PrepareControlPoints(centerPoints, startWidth, endWidth, ptControlUp, ptControlDown);

            var ptFirst = new Point();
            double x1, x2;
            double y1, y2;
            //计算线路开始处的方向
            var dfAn1 = 0.0;
            var dfAn2 = 0.0;

            var ptTail = new Point();
            var ptLeft = new Point();
            var ptRight = new Point();
            x1 = centerPoints[0].X;
            y1 = centerPoints[0].Y;
            x2 = centerPoints[1].X;
            y2 = centerPoints[1].Y;
            //计算起始点的切线方向
            dfAn1 = Math2.CalcAngle(x1, y1, x2, y2);
            var halfWidth = startWidth / 2;
            // ptFirst sits half of startWidth from the first center point, toward the second one;
            // it is the middle point of the curve that closes the start.
            ptFirst.X = x1 + halfWidth * Math.Cos(dfAn1);
            ptFirst.Y = y1 + halfWidth * Math.Sin(dfAn1);

            //计算线路结束处的方向
            int nCount = centerPoints.Length;

            //计算取样最末端点

            x1 = centerPoints[nCount - 2].X;
            y1 = centerPoints[nCount - 2].Y;
            x2 = centerPoints[nCount - 1].X;
            y2 = centerPoints[nCount - 1].Y;
            dfAn2 = Math2.CalcAngle(x1, y1, x2, y2);

            halfWidth = endWidth / 2;

            dfAn1 = dfAn2 + Math.PI / 2;
            // The head points use the full endWidth, twice the body's half width at the end. With
            // dfAn2 = 0, endWidth 10 and end point (0,0), ptLeft is (0,10) and ptRight is (0,-10).
            ptLeft.X = x2 + endWidth * Math.Cos(dfAn1);
            ptLeft.Y = y2 + endWidth * Math.Sin(dfAn1);

            ptRight.X = x2 + endWidth * Math.Cos(dfAn1 + Math.PI);
            ptRight.Y = y2 + endWidth * Math.Sin(dfAn1 + Math.PI);

            //绘制去尾
            ptTail.X = x2 + endWidth * Math.Cos(dfAn2) * 2;
            ptTail.Y = y2 + endWidth * Math.Sin(dfAn2) * 2;

            //得到上控制点集合
            var controlUp = Math2.BezeirPoints(ptControlUp.ToArray(), ptControlUp.Count * 5);
            //得到下控制点集合
            var controlDown = Math2.BezeirPoints(ptControlDown.ToArray(), ptControlDown.Count * 5);
            //绘制上控制点形成的曲线 去尾
            list.AddRange(controlUp);
            list.Add(ptLeft);
            list.Add(ptTail);
            list.Add(ptRight);

            //绘制下控制点形成的曲线
            for (int i = 0, count = controlDown.Length; i < count; i++)
            {
                list.Add(controlDown[count - i - 1]);
            }

            //绘制箭头-起始处
            ptEnd.Add(controlDown[0]);
            ptEnd.Add(ptFirst);
            ptEnd.Add(controlUp[0]);

            var tarr = Math2.BezeirPoints(ptEnd.ToArray(), ptEnd.Count * 5);
            list.AddRange(tarr);
            return list;
        }

        /// <summary>
        /// 路由算法1:角度值调整
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        static double GfAdjustAngle(double a)
        {
            // Wraps by a single 2π at most. For example, -1 becomes 2π - 1, but values below -2π
            // or above 4π stay out of range.
            if (a < 0)
            {
                return a + Math.PI * 2;
            }
            if (a > Math.PI * 2)
            {
                return a - Math.PI * 2;
            }

            return a;
        }

        /// <summary>
        /// 算法计算路由路径长度
        /// </summary>
        /// <param name="aPt"></param>
        /// <returns></returns>
        private static double LineLen(Point[] aPt)
        {
            // Sums the lengths of consecutive segments; an array with fewer than two points gives
            // 0.
            double dfLen = 0;
            for (int i = 0; i < aPt.Length - 1; i++)
            {
                dfLen += Math2.Distance(aPt[i].X, aPt[i].Y, aPt[i + 1].X, aPt[i + 1].Y);
            }

            return dfLen;
        }

        /// <summary>
        /// 算法计算箭头绘制的控制点集合
        /// </summary>
        /// <param name="aPtCenterLine"></param>
        /// <param name="dfStartWidth"></param>
        /// <param name="dfEndWidth"></param>
        /// <param name="aPtControlUp"></param>
        /// <param name="aPtControlDown"></param>
        private static void PrepareControlPoints(Point[] aPtCenterLine, double dfStartWidth, double dfEndWidth, List<Point> aPtControlUp, List<Point> aPtControlDown)
        {
            aPtControlUp.Clear();
            aPtControlDown.Clear();
            double aAngle, aAn1, aAn2;
            double x1, x2;
            double y1, y2;
            double interRadius;
            double totalLen = 0, currentLen = 0;

            totalLen = LineLen(aPtCenterLine);
            x1 = aPtCenterLine[0].X;
            y1 = aPtCenterLine[0].Y;
            x2 = aPtCenterLine[1].X;
            y2 = aPtCenterLine[1].Y;
            aAn1 = Math2.CalcAngle(x1, y1, x2, y2);
            interRadius = dfStartWidth / 2;


            // The start pair is perpendicular to the first segment at half the start width.
            aAngle = aAn1 + Math.PI / 2;
            CalcOnePairPoint(x1, y1, aAngle, interRadius,
                             aPtControlUp, aPtControlDown);
            currentLen += Math2.Distance(x1, y1, x2, y2);
            for (int i = 1; i < aPtCenterLine.Length - 1; i++)
            {
                aAn1 = Math2.CalcAngle(aPtCenterLine[i].X, aPtCenterLine[i].Y, aPtCenterLine[i - 1].X, aPtCenterLine[i - 1].Y);
                aAn2 = Math2.CalcAngle(aPtCenterLine[i].X, aPtCenterLine[i].Y, aPtCenterLine[i + 1].X, aPtCenterLine[i + 1].Y);
                // Places the pair on the bisector of the angle between the backward and forward
                // directions. With a backward angle of π and a forward angle of 0, the difference
                // is π and aAngle is π/2.
                aAngle = aAn2 + GfAdjustAngle(aAn1 - aAn2) / 2;
                GfAdjustAngle(aAngle);

                // The half width is interpolated by the remaining length fraction. With widths 20
                // and 10, totalLen 100 and currentLen 40, it is 5 + 5 × 0.6 = 8.
                interRadius = dfEndWidth / 2 + (dfStartWidth - dfEndWidth) / 2 * ((totalLen - currentLen) / totalLen);
                CalcOnePairPoint(aPtCenterLine[i].X, aPtCenterLine[i].Y, aAngle, interRadius,
                                 aPtControlUp, aPtControlDown);
                currentLen += Math2.Distance(aPtCenterLine[i].X, aPtCenterLine[i].Y, aPtCenterLine[i + 1].X, aPtCenterLine[i + 1].Y);
            }

            int nCount = aPtCenterLine.Length;
            x1 = aPtCenterLine[nCount - 2].X;
            y1 = aPtCenterLine[nCount - 2].Y;
            x2 = aPtCenterLine[nCount - 1].X;
            y2 = aPtCenterLine[nCount - 1].Y;
            aAn2 = Math2.CalcAngle(x1, y1, x2, y2);
            // The end pair is perpendicular to the last segment at endWidth / 2; the head points
            // sit farther out at the full endWidth.
            aAngle = aAn2 + Math.PI / 2;
            interRadius = dfEndWidth / 2;
            CalcOnePairPoint(x2, y2, aAngle, interRadius,
                             aPtControlUp, aPtControlDown);
        }

        /// <summary>
        /// 计算一对控制点1
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <param name="dfAn"></param>
        /// <param name="radius"></param>
        /// <param name="aPtControlUp"></param>
        /// <param name="aPtControlDown"></param>
        private static Point CalcOnePairPoint(double x1, double y1, double dfAn, double radius, List<Point> aPtControlUp, List<Point> aPtControlDown)
        {
            var aPt = new Point();
            double tx, ty;
            //第一点
            tx = x1;
            ty = y1;
            // The upper point lies at angle dfAn and the lower one at dfAn + π, mirrored through
            // the center. The returned value is the lower point.
            aPt.X = tx + radius * Math.Cos(dfAn);
            aPt.Y = ty + radius * Math.Sin(dfAn);
            aPtControlUp.Add(aPt);
            aPtControlUp.Add(aPt);
            aPtControlUp.Add(aPt);
            aPtControlUp.Add(aPt);
            aPtControlUp.Add(aPt);

            dfAn += Math.PI;
            aPt.X = tx + radius * Math.Cos(dfAn);
            aPt.Y = ty + radius * Math.Sin(dfAn);
            aPtControlDown.Add(aPt);
            aPtControlDown.Add(aPt);
            aPtControlDown.Add(aPt);
            aPtControlDown.Add(aPt);
            aPtControlDown.Add(aPt);
            return aPt;
        }
        #endregion
    }
}
