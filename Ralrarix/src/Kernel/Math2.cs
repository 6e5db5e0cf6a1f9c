/*
 * Static plane-geometry helpers on WPF Point and Rect. They cover angle conversion, distances,
 * lengths, areas, near-equality tests, and intersection and containment between rectangles,
 * polylines and polygons. The polygon tests share two private building blocks.
 * ClosestPointOnSegment projects a point onto a segment with a clamped ratio, and
 * PolygonContainsPoint is a ray-crossing test that counts boundary points as inside. Segment
 * crossings go through MathTool.IntersectSegmentPoint or Line2.IntersectSegmentAdvance, and
 * polygon rings are first closed with MakePolyClose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel.Mat;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 平面几何计算工具：角度、距离、范围、相交与包含判断
    /// </summary>
    public static class Math2
    {
        #region 角度

        public static double ToRadians(double degree)
        {
            return degree * Math.PI / 180.0;
        }

        public static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// 由点1指向点2的方向角，弧度，自 x 轴正向逆时针，范围 [0, 2π)
        /// </summary>
        public static double CalcAngle(double x1, double y1, double x2, double y2)
        {
            // Atan2 returns values in (-π, π], and negative results are shifted by 2π. Example:
            // from (0,0) to (0,-1), Atan2 gives -π/2, which becomes 3π/2; identical points give 0.
            double angle = Math.Atan2(y2 - y1, x2 - x1);
            if (angle < 0)
                angle += Math.PI * 2;
            return angle;
        }

        #endregion

        #region 距离、长度、面积

        public static double Distance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }

        public static double DistancePP(Point pt1, Point pt2)
        {
            return Distance(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        public static double SquareDistancePoint(Point pt1, Point pt2)
        {
            // The squared distance skips the square root and is enough wherever only comparisons
            // matter.
            double dx = pt1.X - pt2.X;
            double dy = pt1.Y - pt2.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// 点到折线的最短距离(到各线段，不只是顶点)；只有一个点时为到该点的距离，空线返回 double.MaxValue
        /// </summary>
        public static double DistancePL(Point point, Point[] linePoints)
        {
            // When several segments tie, the smallest distance wins regardless of which segment
            // comes first.
            double distance = double.MaxValue;
            if (linePoints == null || linePoints.Length == 0)
                return distance;
            if (linePoints.Length == 1)
                return DistancePP(point, linePoints[0]);
            for (int i = 0; i < linePoints.Length - 1; i++)
            {
                double ratio;
                Point closest = ClosestPointOnSegment(point, linePoints[i], linePoints[i + 1], out ratio);
                double dist = DistancePP(point, closest);
                if (dist < distance)
                    distance = dist;
            }
            return distance;
        }

        public static double CalcLength(Point[] points)
        {
            // Empty and single-point arrays have no segments, so they also give 0.
            if (points == null)
                return 0;
            double len = 0;
            for (int i = 0; i < points.Length - 1; i++)
            {
                len += DistancePP(points[i], points[i + 1]);
            }
            return len;
        }

        /// <summary>
        /// 海伦公式，由三边长求三角形面积；退化三角形的舍入误差不会得到 NaN
        /// </summary>
        public static double CalcAreaFromEdge(double a, double b, double c)
        {
            // Example: sides 3, 4 and 5 give s = 6 and v = 6 * 3 * 2 * 1 = 36, so the area is 6.
            double s = (a + b + c) * 0.5;
            double v = s * (s - a) * (s - b) * (s - c);
            // This also catches sides that cannot form a triangle: 1, 1 and 3 give s = 2.5 and v =
            // 2.5 * 1.5 * 1.5 * (-0.5) < 0, which returns 0.
            if (v <= 0)
                return 0;
            return Math.Sqrt(v);
        }

        public static Rect CalcRange(Point[] points)
        {
            return MathTool.CalcRange(points);
        }

        #endregion

        #region 曲线

        /// <summary>
        /// 贝塞尔拟合，返回 count + 1 个点
        /// </summary>
        public static Point[] BezeirPoints(Point[] controlPoints, int count)
        {
            return Bezier.CalcBezeirPoints(controlPoints, count).ToArray();
        }

        #endregion

        #region 近似比较

        public static bool NearEqual(double v1, double v2, double eps)
        {
            return Math.Abs(v1 - v2) <= eps;
        }

        public static bool NearZero(double v, double eps = 1e-13)
        {
            return Math.Abs(v) <= eps;
        }

        public static bool NearEqualPoint(Point pt1, Point pt2, double eps)
        {
            return NearEqual(pt1.X, pt2.X, eps) && NearEqual(pt1.Y, pt2.Y, eps);
        }

        public static bool NearEqualPoint3(Point3 pt1, Point3 pt2, double eps)
        {
            return NearEqual(pt1.X, pt2.X, eps) && NearEqual(pt1.Y, pt2.Y, eps) && NearEqual(pt1.Z, pt2.Z, eps);
        }

        #endregion

        #region 相交、包含

        /// <summary>
        /// 矩形相交，边界接触也算相交
        /// </summary>
        public static bool RectIntersects(Rect rect1, Rect rect2)
        {
            // An empty rectangle never intersects anything, itself included.
            if (rect1.IsEmpty || rect2.IsEmpty)
                return false;
            // The comparisons are inclusive, so Rect(0,0,1,1) and Rect(1,0,1,1), which share only
            // the line x = 1, intersect.
            return rect1.Left <= rect2.Right && rect1.Right >= rect2.Left
                && rect1.Top <= rect2.Bottom && rect1.Bottom >= rect2.Top;
        }

        /// <summary>
        /// 折线是否与矩形相交：有点在矩形内，或有线段穿过矩形边
        /// </summary>
        public static bool RectIntersectsLine(Rect rect, Point[] linePoints)
        {
            if (linePoints == null || linePoints.Length == 0 || rect.IsEmpty)
                return false;
            // The cheap bounding-box test rejects far-away lines before any per-point or
            // per-segment work.
            if (!RectIntersects(rect, CalcRange(linePoints)))
                return false;
            foreach (var pt in linePoints)
            {
                if (rect.Contains(pt))
                    return true;
            }
            // The repeated TopLeft closes the ring, so all four sides become segments.
            Point[] rectPoints = new Point[] { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft, rect.TopLeft };
            Point ptInter;
            // This catches lines that cross the rectangle with every vertex outside it.
            return IntersectOnePoint(rectPoints, linePoints, out ptInter);
        }

        /// <summary>
        /// 两折线求交，返回找到的第一个交点
        /// </summary>
        public static bool IntersectOnePoint(Point[] points1, Point[] points2, out Point ptInter)
        {
            ptInter = new Point();
            if (points1 == null || points2 == null)
                return false;
            // Every pair of segments is tried, so the cost is O(n·m); arrays with fewer than two
            // points have no segments and return false.
            for (int i = 0; i < points1.Length - 1; i++)
            {
                for (int j = 0; j < points2.Length - 1; j++)
                {
                    if (MathTool.IntersectSegmentPoint(points1[i], points1[i + 1], points2[j], points2[j + 1], out ptInter))
                        return true;
                }
            }
            // The reset means a false result always leaves the default point, whatever the last
            // failed segment test wrote.
            ptInter = new Point();
            return false;
        }

        /// <summary>
        /// 折线与多边形相交：有点在多边形内(含边界)，或与多边形边相交
        /// </summary>
        public static bool Intersects(Point[] polyPoints, Point[] linePoints)
        {
            if (polyPoints == null || polyPoints.Length < 3 || linePoints == null || linePoints.Length == 0)
                return false;
            // Testing the vertices first catches a line that lies wholly inside and so crosses no
            // edge.
            foreach (var pt in linePoints)
            {
                if (PolygonContainsPoint(polyPoints, pt))
                    return true;
            }
            Point ptInter;
            // Closing the ring adds the last-to-first edge, which an open point list would
            // otherwise miss.
            return IntersectOnePoint(MakePolyClose(polyPoints), linePoints, out ptInter);
        }

        /// <summary>
        /// 多边形完全包含折线：各点都在多边形内(含边界)，且没有线段在内部穿过多边形边
        /// </summary>
        public static bool ContainsLine(Point[] polyPoints, Point[] linePoints)
        {
            if (polyPoints == null || polyPoints.Length < 3 || linePoints == null || linePoints.Length == 0)
                return false;
            foreach (var pt in linePoints)
            {
                if (!PolygonContainsPoint(polyPoints, pt))
                    return false;
            }
            // Closing the ring lets the edge loop below include the last-to-first side.
            var poly = MakePolyClose(polyPoints);
            for (int i = 0; i < linePoints.Length - 1; i++)
            {
                for (int j = 0; j < poly.Length - 1; j++)
                {
                    double lambda1, lambda2;
                    Point pt;
                    bool hit;
                    // 只有在两条线段内部(非端点)的交叉才算穿出
                    if (Line2.IntersectSegmentAdvance(linePoints[i].X, linePoints[i].Y, linePoints[i + 1].X, linePoints[i + 1].Y,
                        poly[j].X, poly[j].Y, poly[j + 1].X, poly[j + 1].Y, out lambda1, out lambda2, out pt, out hit))
                    {
                        // Only crossings strictly inside both segments reject the line, so touches
                        // at polygon corners or line vertices still count as contained. Overlap
                        // with an edge along the same line is reported as no hit. A line that
                        // joins the two arms of a U-shaped polygon crosses inner edges and is
                        // rejected.
                        if (lambda1 > 1e-13 && lambda1 < 1 - 1e-13 && lambda2 > 1e-13 && lambda2 < 1 - 1e-13)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 首尾不同则补上首点，返回新数组；已闭合或少于两点原样返回
        /// </summary>
        public static Point[] MakePolyClose(Point[] points)
        {
            if (points == null || points.Length < 2)
                return points;
            // Point equality compares the coordinates exactly, with no tolerance.
            if (points[0] == points[points.Length - 1])
                return points;
            // A new array is built, so the caller's array is left unchanged.
            var ret = new Point[points.Length + 1];
            Array.Copy(points, ret, points.Length);
            ret[points.Length] = points[0];
            return ret;
        }

        /// <summary>
        /// 折线上离指定点最近的位置：Index 为线段序号，Ratio 为在该线段上的比例 [0, 1]
        /// </summary>
        public static PointOnLine ClosestPointAdvance(Point[] linePoints, Point point)
        {
            // Null or empty input returns null, and a single point is reported as segment 0 with
            // ratio 0.
            if (linePoints == null || linePoints.Length == 0)
                return null;
            if (linePoints.Length == 1)
                return PointOnLine.Create(0, 0, linePoints[0]);

            PointOnLine result = null;
            double minDist = double.MaxValue;
            for (int i = 0; i < linePoints.Length - 1; i++)
            {
                double ratio;
                Point closest = ClosestPointOnSegment(point, linePoints[i], linePoints[i + 1], out ratio);
                // The squared distance orders candidates the same way as the distance. Because the
                // test is a strict <, ties keep the earlier segment: a point on the vertex shared
                // by segments 0 and 1 is reported as segment 0 with ratio 1.
                double dist = SquareDistancePoint(point, closest);
                if (dist < minDist)
                {
                    minDist = dist;
                    result = PointOnLine.Create(i, ratio, closest);
                }
            }
            return result;
        }

        //点在线段上的投影点
        private static Point ClosestPointOnSegment(Point point, Point start, Point end, out double ratio)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double len2 = dx * dx + dy * dy;
            ratio = 0;
            if (len2 > 0)
            {
                // The ratio is the projection parameter, clamped to [0, 1]; a zero-length segment
                // keeps ratio 0 and returns start. Example: start (0,0), end (4,0) and point (1,3)
                // give ratio 4/16 = 0.25 and closest point (1,0).
                ratio = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / len2;
                if (ratio < 0)
                    ratio = 0;
                else if (ratio > 1)
                    ratio = 1;
            }
            return new Point(start.X + dx * ratio, start.Y + dy * ratio);
        }

        //点在多边形内(射线法)，在边上也算在内
        private static bool PolygonContainsPoint(Point[] polyPoints, Point point)
        {
            bool inside = false;
            int count = polyPoints.Length;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                Point pi = polyPoints[i];
                Point pj = polyPoints[j];
                double ratio;
                // The boundary test uses NearZero's default of 1e-13 on the squared distance,
                // which is a distance tolerance of about 3.2e-7.
                if (NearZero(SquareDistancePoint(point, ClosestPointOnSegment(point, pj, pi, out ratio))))
                    return true;
                // The edge must straddle the horizontal line through the point, with one end above
                // and the other not, so a vertex on that line is counted once and pi.Y never
                // equals pj.Y in the division. Each crossing to the right of the point flips
                // inside. Because j starts at count-1, the closing edge is covered whether or not
                // the ring repeats its first point.
                if ((pi.Y > point.Y) != (pj.Y > point.Y) &&
                    point.X < (pj.X - pi.X) * (point.Y - pi.Y) / (pj.Y - pi.Y) + pi.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        #endregion
    }
}
