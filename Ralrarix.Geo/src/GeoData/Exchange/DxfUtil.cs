/*
 * Turns curve descriptions into point lists: an arc between two points given by a bulge factor
 * (the tangent of a quarter of its central angle, as in DXF), an axis-aligned ellipse inside a
 * box, and an arc given by centre, radius and angles. GenerateRoundCorner derives the centre,
 * radius and end angles of its arc and hands them to GenerateArcCoord, which samples DivCount
 * equal angular steps through CalcOneArcPoint2. The ellipse is built on its own from the ellipse
 * equation and quadrant symmetry, giving a closed ring of 4 × DivCount + 1 points.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// DXF交换文件格式相关函数集合。
    /// </summary>
    class DxfUtil
    {
        /// <summary>
        /// 绘制圆弧时的等分数。
        /// </summary>
        private const int  DivCount = 24;    // 等分数

        #region Generate

        /// <summary>
        /// 生成圆弧。
        /// </summary>
        /// <param name="x1">起点X。</param>
        /// <param name="y1">起点Y。</param>
        /// <param name="x2">终点X。</param>
        /// <param name="y2">终点Y。</param>
        /// <param name="dfTan">圆弧因子。</param>
        /// <returns></returns>
        public static List<Point> GenerateRoundCorner(double x1, double y1, double x2, double y2, double dfTan)
        {
            List<Point> arcpoints = new List<Point>();
            arcpoints.Clear();

            // 圆弧因子为0时不生成圆弧
            if (0 == dfTan)
            {
                // A zero factor means a straight segment, so the caller gets an empty list rather
                // than the two end points.
                return arcpoints;
            }

            // The sign only chooses the side of the chord the centre lies on and the sweep order
            // at the end; from here on only the magnitude drives the geometry.
            bool clockwise = dfTan > 0;
            dfTan = Math.Abs(dfTan);

            // 起始点与终点的中点
            double midX = (x1 + x2) / 2;
            double midY = (y1 + y2) / 2;

            double dfDis = Ralrarix.Kernel.Math2.Distance(x1, y1, x2, y2);
            double dfRadius;
            double centerX, centerY;

            double dfTheta;
            // A factor of ±1 is a half circle (4 × atan 1 = π), so the centre is the chord
            // midpoint; e.g. chord (0,0)-(10,0) gives centre (5,0) and radius 5.
            if (1 == Math.Abs(dfTan))
            {
                centerX = midX;
                centerY = midY;
                dfRadius = dfDis / 2;            // 计算半径
            }
            else
            {
                dfDis = Ralrarix.Kernel.Math2.Distance(x1, y1, x2, y2);
                dfTheta = Math.Atan(dfTan) * 4;   // 根据圆弧因子计算图弧对应的圆心角
                // The central angle is four times atan of the factor, and radius = half chord /
                // sin(half angle); e.g. chord length 10 and factor tan(π/8) ≈ 0.414 give θ = π/2
                // and radius 5 / sin(π/4) ≈ 7.07.
                dfRadius = Math.Abs(dfDis / 2 / Math.Sin(dfTheta / 2));                   // 根据圆心角和距离计算半径
                // This is the distance from the chord midpoint to the centre along the
                // perpendicular, e.g. 5/tan(pi/4) = 5 for the same case. It is negative for an arc
                // over a half circle, whose centre lies on the other side of the chord.
                double dist = dfDis / 2 / Math.Tan(dfTheta / 2);            // 扁平三角的中点到中心的距离

                // The centre is moved from the chord midpoint by dist along the direction
                // Math2.CalcAngle returns for the chord, turned a quarter turn one way for a
                // positive factor and the other way for a negative one.
                double angle = Ralrarix.Kernel.Math2.CalcAngle(x1, y1, x2, y2);

                if (clockwise)
                {
                    angle += (Math.PI / 2);
                }
                else
                {
                    angle -= (Math.PI / 2);
                }

                // 计算出中心
                centerX = midX + dist * Math.Cos(angle);
                centerY = midY + dist * Math.Sin(angle);
            }

            // 生成矩形。
            Rect rcArc = new Rect(new Point(centerX - dfRadius, centerY - dfRadius), new Point(centerX + dfRadius, centerY + dfRadius));

            // 计算起点相对于中心的角度
            double startAngle = Ralrarix.Kernel.Math2.CalcAngle(centerX, centerY, x1, y1);
            // Both end angles are measured from the derived centre, so they can go straight into
            // GenerateArcCoord.
            double endAngle = Ralrarix.Kernel.Math2.CalcAngle(centerX, centerY, x2, y2);

            // 根据方向决定起止角度的顺序
            if (clockwise)
            {
                // GenerateArcCoord always sweeps with increasing angle, so a positive factor is
                // sampled from the start point to the end point, while a negative one is sampled
                // from the end point back to the start point.
                return DxfUtil.GenerateArcCoord(new Point(centerX, centerY), dfRadius, startAngle, endAngle);
            }

            return DxfUtil.GenerateArcCoord(new Point(centerX, centerY), dfRadius, endAngle, startAngle);
        }


        /// <summary>
        /// 生成椭圆。
        /// </summary>
        /// <param name="x1">X1。</param>
        /// <param name="y1">Y1。</param>
        /// <param name="x2">X2。</param>
        /// <param name="y2">Y2。</param>
        /// <returns>椭圆坐标点集合。</returns>
        public static List<Point> GenerateEllipseCoord(double x1, double y1, double x2, double y2)
        {
            // Normalises the box so that x1 is the left edge and y1 the larger (top) y, whatever
            // corner order the caller used.
            if (x2 < x1)
            {
                double tmp = x2;
                x2 = x1;
                x1 = tmp;
            }
            if (y2 > y1)
            {
                double tmp = y2;
                y2 = y1;
                y1 = tmp;
            }

            // A zero-width or zero-height box has no area and yields an empty list.
            if (x2 - x1 == 0 || y2 - y1 == 0)
                return new List<Point>();

             int COUNT = DivCount;
             double a;        //椭圆X方向半轴
             double b;        //椭圆Y方向半轴
             double _x0;
             double _y0;
             double _r;       //中心到椭圆点的X方向距离
             double k;        //三个临时变量
             double kx;
             double ky;
             double _x;       //临时存储X
             double _y;       //临时存储Y
             Point[] ptDray;         //点序列

        //这里求ptDray数组的大小的原因是确保弧线靠近中点部分描绘的足够精细
            ptDray = new Point[4 * COUNT + 1];
            for (int cou = 0; cou < ptDray.Length; cou++)
            {
                ptDray[cou] = new Point();
            }

            //初始化变量
            a = (x2 - x1) / 2;
            b = (y1 - y2) / 2;

            _x0 = (x2 + x1) / 2;
            _y0 = (y2 + y1) / 2;

            //弧度
            double angle = Math.PI / (2 * COUNT);
            //根据椭圆方程计算椭圆的1/4的点的坐标
            for (int i = 1; i < COUNT; i++)
            {
                // Point i lies on the ray at angle i·π/48 (3.75° for DivCount 24) from the centre;
                // putting y = k·x into x²/a² + y²/b² = 1 gives x = a·b / √(b² + a²k²), which is
                // _r. Example: a = 2, b = 1, i = 12 gives k = 1 and _r = √0.8 ≈ 0.894, an offset
                // of (0.894, 0.894).
                k = Math.Tan(angle * i);
                ky = k * k;
                kx = a * a;
                _y = b * b;

                _r = Math.Sqrt(kx * _y / (_y + kx * ky));
                ptDray[i].X = _x0 + _r;
                ptDray[i].Y = _y0 + _r * k;
            }
            // Index COUNT is the top of the ellipse; it is set directly because the loop above
            // would need tan(π/2).
            ptDray[COUNT].X = _x0;
            ptDray[COUNT].Y = y1;

            //求出其它点的坐标
            //这里调用镜像点的方法得出下一象限的点，而椭圆的对称点同样是椭圆上的点。于是就求得了所有的点数
            for (int cou = COUNT + 1; cou < 2 * COUNT; cou++)
            {
                // Second quadrant: index COUNT + j mirrors index COUNT − j across the vertical
                // line through the centre.
                ptDray[cou].X = 2 * _x0 - ptDray[2 * COUNT - cou].X;
                ptDray[cou].Y = ptDray[2 * COUNT - cou].Y;
            }

            ptDray[2 * COUNT].X = x1;
            ptDray[2 * COUNT].Y = _y0;

            for (int cou = 2 * COUNT + 1; cou < 3 * COUNT; cou++)
            {
                // Third quadrant: each index 2·COUNT + i is the first-quadrant point i reflected
                // through the centre.
                ptDray[cou].X = 2 * _x0 - ptDray[cou - 2 * COUNT].X;
                ptDray[cou].Y = 2 * _y0 - ptDray[cou - 2 * COUNT].Y;
            }

            ptDray[3 * COUNT].X = _x0;
            ptDray[3 * COUNT].Y = y2;

            for (int cou = 3 * COUNT + 1; cou < 4 * COUNT; cou++)
            {
                // Fourth quadrant mirrors the first across the horizontal line through the centre,
                // pairing index 4·COUNT − i with i.
                ptDray[cou].X = ptDray[4 * COUNT - cou].X;
                ptDray[cou].Y = 2 * _y0 - ptDray[4 * COUNT - cou].Y;
            }

            // Index 0 and the last index both hold the rightmost point, so the 97 points form a
            // closed ring that runs counterclockwise in a y-up frame.
            ptDray[0].X = x2;
            ptDray[0].Y = _y0;
            ptDray[4 * COUNT].X = x2;
            ptDray[4 * COUNT].Y = _y0;

            //将数组转换成点集合
            return new List<Point>(ptDray);
        }

        #endregion
        #region Util
        // 计算点

        private static Point CalcOneArcPoint2(double centerX, double centerY, double radius, double an)
        {
            // Polar to Cartesian: an is in radians, measured from the positive x axis.
            double tran = radius * Math.Cos(an);
            double tmpan = radius * Math.Sin(an);
            double x = centerX + tran;
            double y = centerY + tmpan;

            return new Point(x, y);
        }


        /// <summary>
        /// 生成圆弧。
        /// </summary>
        /// <param name="center">圆心。</param>
        /// <param name="radius">半径。</param>
        /// <param name="anStart">起始角度。</param>
        /// <param name="anEnd">结束角度。</param>
        /// <returns>圆弧坐标点集合。</returns>
        public static List<Point> GenerateArcCoord(Point center, double radius, double anStart, double anEnd)
        {
            // 将anEnd、anStart约束在2pi以内
            while (anStart >= Math.PI * 2 - 1.0e-9)
            {
                // Only angles at or above 2π are reduced; negative angles stay as they are, and
                // the 1e-9 tolerance also folds a value a hair below 2π down to about 0.
                anStart -= Math.PI * 2;
            }
            while (anEnd >= Math.PI * 2 - 1.0e-9)
            {
                anEnd -= Math.PI * 2;
            }

            // 将anEnd约束在[anStart, 2pi + anStart]之间
            while (anEnd < anStart - 1.0e-9)
            {
                // After this the sweep anEnd − anStart lies in about [0, 2π), so sampling always
                // runs with increasing angle; e.g. start 3π/2 and end π/2 become end 5π/2, a sweep
                // of π.
                anEnd += Math.PI * 2;
            }

            List<Point> retPoint = new List<Point>();

            // The sweep is split into DivCount steps; a π/2 sweep gives steps of π/48, about 24
            // loop points plus the end point. When both ends coincide the step is 0, the loop is
            // skipped and only the end point is returned.
            double anStep = (anEnd - anStart) / DivCount;
            for (double an = anStart; an < anEnd; an += anStep)
            {
                retPoint.Add(CalcOneArcPoint2(center.X, center.Y, radius, an));
            }

            // The end point is added on its own so the list always ends exactly at anEnd, whatever
            // the accumulated steps reached.
            retPoint.Add(CalcOneArcPoint2(center.X, center.Y, radius, anEnd));

            return retPoint;
        }

        #endregion
    }
}
