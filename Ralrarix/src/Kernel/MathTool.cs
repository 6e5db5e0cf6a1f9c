/*
 * Provides static 2D and 3D geometry helpers, degree/minute/second conversions, conversions
 * between Point3 and Vector3d, and two small data types. Bounding ranges come from a single
 * min/max scan, and duplicate filtering keeps a running last-kept point. Polyline clipping passes
 * each consecutive point pair to ClipOneLineSegmentByRect, which rejects a segment by bounding-box
 * overlap or hands it to ClipLineByRectInner. ClipLineByRectInner intersects the segment with the
 * four rectangle edges through IntersectSegment, and ClipLineByRect then joins clipped pieces
 * whose ends meet. Point3Array serializes its points as one string through PointArrayCompress, and
 * ColorF stores float channels where 1.0 corresponds to byte 255.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Ralrarix.Kernel
{
    public class MathTool
    {
        #region 二维几何计算类

        /// <summary>
        /// Returns the axis-aligned bounds of the points in one pass, with null or empty input
        /// giving a zero rect at the origin. For (1,5) and (4,2) the result is X=1, Y=2, Width=3,
        /// Height=3, and a single point gives zero width and height at that point.
        /// </summary>
        public static Rect CalcRange(Point[] points)
        {
            if (points == null || points.Length == 0)
            {
                return new Rect(0, 0, 0, 0);
            }
            double minx = double.MaxValue, miny = double.MaxValue;
            double maxx = double.MinValue, maxy = double.MinValue;
            for (int ptCount = 0; ptCount < points.Length; ptCount++)
            {
                minx = Math.Min(minx, points[ptCount].X);
                miny = Math.Min(miny, points[ptCount].Y);
                maxx = Math.Max(maxx, points[ptCount].X);
                maxy = Math.Max(maxy, points[ptCount].Y);
            }
            return new Rect(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary>
        /// Works the same way as CalcRange with a Z axis added, but returns a default Box for null
        /// or empty input and builds the result from the six extremes.
        /// </summary>
        public static Box CalcRange3(Point3[] points)
        {
            if (points == null || points.Length == 0)
            {
                return new Box();
            }
            double minx, miny, minz, maxx, maxy, maxz;
            minx = miny = minz = double.MaxValue;
            maxx = maxy = maxz = double.MinValue;
            for (int ptCount = 0; ptCount < points.Length; ptCount++)
            {
                Point3 pt = points[ptCount];
                minx = Math.Min(minx, pt.X);
                miny = Math.Min(miny, pt.Y);
                minz = Math.Min(minz, pt.Z);
                maxx = Math.Max(maxx, pt.X);
                maxy = Math.Max(maxy, pt.Y);
                maxz = Math.Max(maxz, pt.Z);
            }
            return Box.CreateFromDouble(minx, miny, minz, maxx, maxy, maxz);
        }


        /// <summary>
        /// Drops each point that lies within minDis of the last kept point on every axis. The
        /// comparison is against the last kept point, not the previous input point, so steps that
        /// are each smaller than minDis still add up. With minDis 0.5, the points (0,0,0),
        /// (0.3,0,0), (0.6,0,0) keep the first and third. Null or empty input returns null, not an
        /// empty array.
        /// </summary>
        public static Point3[] FilterDuplicatedPoints3(Point3[] points, double minDis = 1e-9, bool clearPolyBeginEnd = false)
        {
            List<Point3> result = new List<Point3>();
            if (points == null || points.Length == 0) return null;
            int num = points.Length;
            Point3 last = points[0];
            result.Add(last);
            for (int i = 1; i < num; i++)
            {
                Point3 cur = points[i];
                if (Math.Abs(cur.X - last.X) > minDis ||
                    Math.Abs(cur.Y - last.Y) > minDis ||
                    Math.Abs(cur.Z - last.Z) > minDis)
                {
                    result.Add(cur);
                    last = cur;
                }
            }
            // When a ring's closing point matches its first point within 1e-13, that point is
            // removed. This is tried only when four or more points remain, so a triangle given as
            // four points loses its closer and a three-point list is left alone.
            if (clearPolyBeginEnd)
            {
                if (result.Count > 3)
                {
                    if (Math2.NearEqualPoint3(result[0], result[result.Count - 1], 1e-13))
                    {
                        result.RemoveAt(result.Count - 1);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// This is the 2D form of FilterDuplicatedPoints3. It has the same last-kept comparison,
        /// the same null return for empty input and the same removal of the closing point.
        /// </summary>
        public static Point[] FilterDuplicatedPoints(Point[] points, double minDis = 1e-9, bool clearPolyBeginEnd = false)
        {
            List<Point> result = new List<Point>();
            if (points == null || points.Length == 0) return null;
            int num = points.Length;
            Point last = points[0];
            result.Add(last);
            for (int i = 1; i < num; i++)
            {
                Point cur = points[i];
                if (Math.Abs(cur.X - last.X) > minDis || Math.Abs(cur.Y - last.Y) > minDis)
                {
                    result.Add(cur);
                    last = cur;
                }
            }
            if (clearPolyBeginEnd)
            {
                if (result.Count > 3)
                {
                    if (Math2.NearEqualPoint(result[0], result[result.Count - 1], 1e-13))
                    {
                        result.RemoveAt(result.Count - 1);
                    }
                }
            }
            return result.ToArray();
        }

        public static bool IntersectSegmentPoint(Point pt1, Point pt2, Point pt3, Point pt4,out Point resultPoint)
        {
            return IntersectSegment(pt1.X, pt1.Y, pt2.X, pt2.Y, pt3.X, pt3.Y, pt4.X, pt4.Y, out resultPoint);
        }

        /// <summary>
        /// Solves the two segments' parametric equations. When false is returned, resultPoint keeps
        /// its default value.
        /// </summary>
        public static bool IntersectSegment(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4,out Point resultPoint)
        {
            resultPoint = new Point();
            // Cheap rejection: if the segments' bounding boxes do not overlap on either axis, they
            // cannot meet.
            if (Math.Min(y1, y2) > Math.Max(y3, y4) || Math.Max(y1, y2) < Math.Min(y3, y4) || Math.Min(x1, x2) > Math.Max(x3, x4) || Math.Max(x1, x2) < Math.Min(x3, x4))
            {
                return false;
            }
            double a1 = x2 - x1;
            double b1 = y2 - y1;
            double a2 = x4 - x3;
            double b2 = y4 - y3;
            double c, d;
            c = x1 - x3;
            d = y1 - y3;
            // The divisor is the 2D cross product of the two direction vectors. When it is near
            // zero the segments are parallel or collinear, and this path always returns false,
            // even for collinear segments that overlap.
            double divisor = a1 * b2 - a2 * b1;
            if (Math2.NearEqual(Math.Abs(divisor), 0, 1e-13))
            {
                if ( y1 != y2)
                {
                    Math2.NearEqual(0, a1 * a2 * d + a1 * b2 * x3 - a2 * b1 * x1, 1e-13);
                }
                else
                {
                    Math2.NearEqual(x1, x3, 1e-13);
                }
                return false;
            }
            // T is the position along the first segment and U the position along the second, each
            // 0 at its start and 1 at its end. For (0,0)-(2,0) against (1,-1)-(1,1): a1=2, b1=0,
            // a2=0, b2=2, c=-1, d=1 and divisor=4, so T=2/4=0.5 and U=2/4=0.5, which gives (1,0).
            double numeratorT = a2 * d - c * b2;
            double numeratorU = a1 * d - c * b1;
            double T,U;
            T = U = 0;
            T = numeratorT / divisor;
            U = numeratorU / divisor;
            if (T >= 0 && T <= 1 && U >= 0 && U <= 1)
            {
                double x, y;
                // When a parameter is within 1e-13 of an end, that endpoint's exact input
                // coordinates are returned instead of the computed ones. A hit at a shared vertex
                // therefore equals the input point exactly, which matters for the Array.IndexOf
                // check in ClipLineByRectInner.
                if (Math2.NearEqual(T, 0, 1e-13))
                {
                    x = x1; y = y1;
                }
                else if (Math2.NearEqual(T, 1, 1e-13))
                {
                    x = x2; y = y2;
                }
                else if (Math2.NearEqual(U, 0, 1e-13))
                {
                    x = x3; y = y3;
                }
                else if (Math2.NearEqual(U, 1, 1e-13))
                {
                    x = x4; y = y4;
                }
                else
                {
                    x = x1 + T * a1; y = y1 + T * b1;
                }
                resultPoint = new Point(x, y);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clips a segment to the rectangle by intersecting it with the four edges. pt1 and pt2
        /// start as the input endpoints, but they only hold a clipped result when true is returned.
        /// </summary>
        private static bool ClipLineByRectInner(double x1, double y1, double x2, double y2, Rect rect, out Point pt1, out Point pt2)
        {
            pt1 = new Point(x1, y1);
            pt2 = new Point(x2, y2);
            Point[] flagPoint = new Point[4];
            int intersectPointNum = 0, flag = 0;
            Point interPoint;
            double left = rect.X, top = rect.Y, right = rect.X + rect.Width, bottom = rect.Y + rect.Height;
            // Each edge is tested in turn and every distinct hit is stored. A segment through a
            // corner hits two edges at that one point, which is kept once, and only the first two
            // stored hits are ever used.
            flag = IntersectSegment(x1, y1, x2, y2, left, top, left, bottom, out interPoint) ? 1 : 0;
            if (1 == flag && Array.IndexOf(flagPoint, interPoint, 0, intersectPointNum) < 0)
            {
                flagPoint[intersectPointNum] = interPoint;
                intersectPointNum++;
            }
            flag = IntersectSegment(x1, y1, x2, y2, left, bottom, right, bottom, out interPoint) ? 1 : 0;
            if (1 == flag && Array.IndexOf(flagPoint, interPoint, 0, intersectPointNum) < 0)
            {
                flagPoint[intersectPointNum] = interPoint;
                intersectPointNum++;
            }
            flag = IntersectSegment(x1, y1, x2, y2, right, bottom, right, top, out interPoint) ? 1 : 0;
            if (1 == flag && Array.IndexOf(flagPoint, interPoint, 0, intersectPointNum) < 0)
            {
                flagPoint[intersectPointNum] = interPoint;
                intersectPointNum++;
            }
            flag = IntersectSegment(x1, y1, x2, y2, right, top, left, top, out interPoint) ? 1 : 0;
            if (1 == flag && Array.IndexOf(flagPoint, interPoint, 0, intersectPointNum) < 0)
            {
                flagPoint[intersectPointNum] = interPoint;
                intersectPointNum++;
            }
            // With no edge hit there is nothing to return. ClipOneLineSegmentByRect returns a
            // segment that lies fully inside before it ever reaches this method.
            if (intersectPointNum <= 0) return false;
            // A single hit means at most one endpoint is inside, and that endpoint becomes the
            // second point. A segment that only touches a corner from outside hits two edges at
            // one point, which is stored once. Neither of its endpoints is contained, so false is
            // returned.
            if (1 == intersectPointNum)
            {
                if (rect.Contains(new Point(x1, y1)))
                {
                    flagPoint[1] = new Point(x1, y1);
                }
                else if (rect.Contains(new Point(x2, y2)))
                {
                    flagPoint[1] = new Point(x2, y2);
                }
                else
                {
                    return false;
                }
            }
            pt1 = flagPoint[0];
            pt2 = flagPoint[1];
            // The points are swapped when their order runs against the input direction on either
            // axis, so the clipped piece keeps the input's direction. For a box 0..10, the input
            // (11,5)→(-1,5) stores (0,5) and then (10,5). The product is 12×(-10) < 0, so the
            // result becomes (10,5)→(0,5).
            if ((x1 - x2) * (pt1.X - pt2.X) < 0 || (y1 - y2) * (pt1.Y - pt2.Y) < 0)
            {
                Point temp = pt1;
                pt1 = pt2;
                pt2 = temp;
            }

            return true;
        }

        /// <summary>
        /// Clips a polyline to rect and returns the parts that lie inside as separate polylines. If
        /// a clipped segment starts within 1e-13 of the current piece's end, it extends that piece.
        /// Otherwise the current piece is closed and a new one starts. With box 0..10 and the
        /// points (5,5),(15,5),(15,8),(5,8), the result is (5,5)-(10,5) and (10,8)-(5,8). Fewer
        /// than two points give an empty list.
        /// </summary>
        public static List<Point[]> ClipLineByRect(Point[] aPt, Rect rect)
        {
            List<Point[]> lines = new List<Point[]>();
            int obNumPoint = aPt.Length;
            List<Point> linesInBox = new List<Point>();
            Point sPt, ePt;
            for (int obPoint = 0; obPoint < obNumPoint - 1; obPoint++)
            {
                if (ClipOneLineSegmentByRect(aPt[obPoint], aPt[obPoint + 1], rect, out sPt, out ePt))
                {
                    if (linesInBox.Count == 0)
                    {
                        linesInBox.Add(sPt);
                        linesInBox.Add(ePt);
                    }
                    else
                    {
                        Point lastPoint = linesInBox[linesInBox.Count - 1];
                        if (Math2.NearEqual((lastPoint.X - sPt.X), 0, 1e-13) && 
                            Math2.NearEqual((lastPoint.Y - sPt.Y), 0, 1e-13))
                        {
                            linesInBox.Add(ePt);
                        }
                        else
                        {
                            lines.Add(linesInBox.ToArray());
                            linesInBox = new List<Point>();
                            linesInBox.Add(sPt);
                            linesInBox.Add(ePt);
                        }
                    }
                }
            }
            if (linesInBox.Count > 0)
            {
                lines.Add(linesInBox.ToArray());
            }
            return lines;
        }

        /// <summary>
        /// If both endpoints are inside the rectangle, edges included, the segment is returned
        /// unchanged. If both are outside, the segment's bounding box is checked against rect
        /// first, and a miss returns false with default points. In every other case
        /// ClipLineByRectInner does the edge intersection.
        /// </summary>
        private static bool ClipOneLineSegmentByRect(Point srcPt1, Point srcPt2, Rect rect, out Point pt1, out Point pt2)
        {
            double left = rect.X, top = rect.Y, right = rect.Right, bottom = rect.Bottom;

            bool isClipLinesInBox = false;
            bool lp1Inbox = srcPt1.X >= left && srcPt1.X <= right && srcPt1.Y >= top && srcPt1.Y <= bottom;
            bool lp2Inbox = srcPt2.X >= left && srcPt2.X <= right && srcPt2.Y >= top && srcPt2.Y <= bottom;
            if (lp1Inbox && lp2Inbox)
            {
                isClipLinesInBox = true;
                pt1 = srcPt1;
                pt2 = srcPt2;
            }
            else
            {
                if (!lp1Inbox && !lp2Inbox)
                {
                    double minXS = Math.Min(srcPt1.X, srcPt2.X), minYS = Math.Min(srcPt1.Y, srcPt2.Y);
                    double maxXS = Math.Max(srcPt1.X, srcPt2.X), maxYS = Math.Max(srcPt1.Y, srcPt2.Y);
                    if (!(left <= maxXS && right >= minXS && top <= maxYS && bottom >= minYS))
                    {
                        pt1 = new Point();
                        pt2 = new Point();
                        return false;
                    }
                }
                isClipLinesInBox = ClipLineByRectInner(srcPt1.X, srcPt1.Y, srcPt2.X, srcPt2.Y, rect, out pt1, out pt2);
            }
            return isClipLinesInBox;
        }

        #endregion
    }

    public class MathUtil
    {
        /// <summary>
        /// Returns 2 to the power level by shifting, so level 3 gives 8. C# uses only the low five
        /// bits of the shift count, so level 31 gives int.MinValue and level 32 gives 1.
        /// </summary>
        public static int IntPow(int level)
        {
            return 1 << level;
        }

        public static int DegreeFromDegree(double degree)
        {
            return SystemHelper.ToInt(degree);
        }

        /// <summary>
        /// The fraction left after SystemHelper.ToInt removes the degrees is scaled by 60 and
        /// converted again.
        /// </summary>
        public static int MinuteFromDegree(double degree)
        {
            return SystemHelper.ToInt((degree - SystemHelper.ToInt(degree)) * 60);
        }

        public static int SecondFromDegree(double degree)
        {
            return SystemHelper.ToInt(SecondFromDegreeFloat(degree));
        }

        //取度数的秒数值
        public static double SecondFromDegreeFloat(double degree)
        {
            // Seconds are what remains after whole degrees and whole minutes are removed, each by
            // SystemHelper.ToInt, scaled by 60. For 30.2525 the steps give 30, then 15 from 15.15,
            // leaving 0.15×60 = 9 seconds.
            double iDegree = SystemHelper.ToInt(degree);
            double iMinute = SystemHelper.ToInt((degree - iDegree) * 60);
            return (((degree - iDegree) * 60) - iMinute) * 60;
        }


        //度,分,秒 转换为 角度,单位为度
        public static double DegreeFromDMS(int degree, int minute, float second)
        {
            double dMinute = minute;
            double dSecond = second;
            return degree + dMinute / 60 + dSecond / 3600;
        }


        public static Point3 ToPoint(Ralrarix.Kernel.Mat.Vector3d v)
        {
            return new Point3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Builds a new list, copying the three components of each vector into a Point3.
        /// </summary>
        public static List<Point3> ToPointArray(List<Ralrarix.Kernel.Mat.Vector3d> vs)
        {
            List<Point3> ret = new List<Point3>();
            foreach (var v in vs)
            {
                ret.Add(new Point3(v.X, v.Y, v.Z));
            }
            return ret;
        }

        public static Ralrarix.Kernel.Mat.Vector3d ToVector(Point3 point)
        {
            return new Ralrarix.Kernel.Mat.Vector3d(point.X, point.Y, point.Z);
        }


        /// <summary>
        /// Builds a new list of vectors from the array's components, one vector per point.
        /// </summary>
        public static List<Ralrarix.Kernel.Mat.Vector3d> ToVectorArray(Point3[] points)
        {
            List<Ralrarix.Kernel.Mat.Vector3d> vs = new List<Ralrarix.Kernel.Mat.Vector3d>();
            foreach (var point in points)
            {
                vs.Add(new Ralrarix.Kernel.Mat.Vector3d(point.X, point.Y, point.Z));
            }
            return vs;
        }
    }

    /// <summary>
    /// A list of Point3 that XmlSerializer writes as a single text element produced by
    /// PointArrayCompress, instead of one element per point.
    /// </summary>
    public class Point3Array : List<Point3>, IXmlSerializable
    {
        public Point3Array() : base() { }
        public Point3Array(List<Point3> points) : base(points) { }
        public Point3Array(Point3[] points) : base(points) { }
        public Point3Array(Point3Array points) : base(points) { }

        #region IXmlSerializable 成员

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element's whole content as one string and replaces any points already in the
        /// list with the decoded ones. ReadElementContentAsString also moves the reader past the
        /// element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            List<Point3> points = Helper.PointArrayCompress.FromString(reader.ReadElementContentAsString());
            Clear();
            AddRange(points);
        }

        /// <summary>
        /// Writes the encoded points as text inside the element the serializer has already opened,
        /// passing 10000 as PointArrayCompress.ToString's second argument.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            string result = Ralrarix.Kernel.Helper.PointArrayCompress.ToString(this, 10000);
            writer.WriteString(result);
        }

        #endregion

    }

    /// <summary>
    /// An RGBA color with float channels that are set only in the constructor. By default it is
    /// opaque black (0,0,0,1).
    /// </summary>
    public class ColorF
    {
        private float _r;
        private float _g;
        private float _b;
        private float _a;

        public ColorF(float r = 0.0f, float g = 0.0f, float b = 0.0f, float a = 1.0f)
        {
            _r = r;
            _g = g;
            _b = b;
            _a = a;
        }

        /// <summary>
        /// Maps byte channels into 0..1: 255 becomes 1.0 and 128 becomes about 0.502.
        /// </summary>
        private const float _colorReverse = 1.0f / 255.0f;
        public static ColorF FromIntRgba(int r, int g, int b, int a = 255)
        {
            return new ColorF(r * _colorReverse, g * _colorReverse, b * _colorReverse, a * _colorReverse);
        }

        public ColorF Clone()
        {
            return new ColorF(_r, _g, _b, _a);
        }

        /// <summary>
        /// Scales each channel back by 255 and casts it to byte, which drops the fractional part,
        /// so 0.5 gives 127 and not 128.
        /// </summary>
        public System.Windows.Media.Color ToColor()
        {
            return System.Windows.Media.Color.FromArgb(
            (byte)(_a * 255.0f),
            (byte)(_r * 255.0f),
            (byte)(_g * 255.0f),
            (byte)(_b * 255.0f));
        }

        public float[] ToFloats()
        {
            return new float[] { _r, _g, _b, _a };
        }

        public float[] ToRgbFloats()
        {
            return new float[] { _r, _g, _b };
        }

        public float Alpha { get { return _a; } }

        public static ColorF FromColor(System.Windows.Media.Color color)
        {
            return new ColorF(color.R * _colorReverse, color.G * _colorReverse, color.B * _colorReverse, color.A * _colorReverse);
        }

        public static ColorF FromColor(System.Drawing.Color color)
        {
            return new ColorF(color.R * _colorReverse, color.G * _colorReverse, color.B * _colorReverse, color.A * _colorReverse);
        }

        /// <summary>
        /// Alpha below 0.99 counts as transparent. A byte alpha of 252 (≈0.988) is transparent and
        /// 253 (≈0.992) is not, while IsTransparentIntAlpha treats anything below 255 as
        /// transparent.
        /// </summary>
        public bool IsTransparent()
        {
            return (_a < 0.99f);
        }

        public static bool IsTransparentFloatAlpha(float alpha)
        {
            return (alpha < 0.99f);
        }

        public static bool IsTransparentIntAlpha(int alpha)
        {
            return (alpha < 255);
        }

        /// <summary>
        /// Interpolates each channel separately. Amount 0 gives value1, 1 gives value2, and amount
        /// is not clamped, so values outside 0..1 extrapolate. For example, a red channel going
        /// from 0.2 to 0.6 at amount 0.25 gives 0.3.
        /// </summary>
        public static ColorF Lerp(ColorF value1, ColorF value2, float amount)
        {
            return new ColorF(
                LerpDouble(value1._r, value2._r, amount),
                LerpDouble(value1._g, value2._g, amount),
                LerpDouble(value1._b, value2._b, amount),
                LerpDouble(value1._a, value2._a, amount));
        }

        public static float LerpDouble(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        /// <summary>
        /// Two nulls are equal and a single null is not. Otherwise each channel must match exactly
        /// as a float, with no tolerance.
        /// </summary>
        public static bool IsEqual(ColorF c1, ColorF c2)
        {
            if (c1 == null || c2 == null)
                return (c1 == null && c2 == null);

            return (c1._a == c2._a) &&
            (c1._r == c2._r) &&
            (c1._g == c2._g) &&
            (c1._b == c2._b);
        }
    }
}
