/*
 * Indexes a long polyline for fast viewport queries. SubLineSeg builds a shallow tree: each node
 * keeps its points and bounds, and nodes at levels 0 and 1 with more than 256 points are cut into
 * consecutive chunks by spatial extent. IndexedLine2 owns the root and a thinned copy of the
 * points. For a small clip rectangle it walks the tree, keeping leaves whose bounds touch the
 * rectangle. For a larger one it returns the thinned points directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.Kernel.Mat
{
    // 用于线段快速裁剪的数据结构，一位多层次
    // 线段根据分段点数来划分层次,256个点，2个点，1024个点，4个点，4096个点，8个点
    // 每一层对线段均分
    // 裁剪线段时从最高层(按点数排序)开始向低层裁剪，直到第一层
    // 第一层不再分割线段
    internal class SubLineSeg
    {
        public int Level;
        public Rect Bounds;
        public Point[] Points;
        public List<SubLineSeg> SubSegs = new List<SubLineSeg>();

        /// <summary>
        /// Bounds come from Math2.CalcRange unless passed in. Only levels 0 and 1 are split, so the
        /// tree has at most three levels.
        /// </summary>
        public SubLineSeg(int level, Point[] points, Rect? bounds = null)
        {
            Level = level;
            Points = points;
            if (bounds == null)
            {
                Bounds = Math2.CalcRange(points);
            }
            else
            {
                Bounds = (Rect)bounds;
            }
            if (level < 2)
            {
                var divCount = GetSplitDivCount(points.Length);
                if (divCount > 0)
                {
                    SplitSubSegs(divCount);
                }
            }
        }

        /// <summary>
        /// Division count by point count: above 4096 gives 8, above 1024 gives 4, above 256 gives
        /// 2, otherwise 0, which means no split.
        /// </summary>
        public static int GetSplitDivCount(int ptCount)
        {
            if (ptCount > 4096)
            {
                return 8;
            }
            if (ptCount > 1024)
            {
                return 4;
            }
            if (ptCount > 256)
            {
                return 2;
            }
            return 0;
        }

        private void SplitSubSegs(int divCount)
        {
            if (divCount <= 0)
            {
                return;
            }
            SubSegs.Clear();
            // divX is the largest extent a chunk's box may reach. Bounds of 800×400 with divCount
            // 2 give divX = 400.
            var divX = Math.Max(Bounds.Width, Bounds.Height) / (double)divCount;
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            var pointiesseg = new List<Point>();
            var ptCount = Points.Length;
            for (int j = 0; j < ptCount; j++)
            {
                var pt = Points[j];
                pointiesseg.Add(pt);

                minX = Math.Min(minX, pt.X);
                minY = Math.Min(minY, pt.Y);
                maxX = Math.Max(maxX, pt.X);
                maxY = Math.Max(maxY, pt.Y);
                // When a chunk's box grows past divX, the chunk is closed with the current point
                // included. Then j-- revisits that point as the first point of the next chunk, so
                // adjacent chunks share an endpoint and stay connected. A single point has zero
                // extent and cannot close a chunk again, so the loop moves on. The last two points
                // never close a chunk, so after any split the final chunk has at least three
                // points.
                if (j < (ptCount - 2))
                {
                    if ((maxX - minX) > divX || (maxY - minY) > divX)
                    {
                        AddSubSeg(pointiesseg, new Rect(minX, minY, maxX - minX, maxY - minY));
                        minX = minY = double.MaxValue;
                        maxX = maxY = double.MinValue;
                        pointiesseg.Clear();
                        j--;
                    }
                }
            }
            // The remaining points form the final chunk, with bounds computed by the child
            // constructor.
            AddSubSeg(pointiesseg);
        }

        private void AddSubSeg(List<Point> segPoints, Rect? bounds = null)
        {
            // Chunks with fewer than two points describe no segment and are dropped.
            if (segPoints.Count < 2)
            {
                return;
            }
            var subSeg = new SubLineSeg(Level + 1, segPoints.ToArray(), bounds);
            SubSegs.Add(subSeg);
        }

        #region ClipLine

        /// <summary>
        /// Subtrees whose bounds miss clipRect are skipped entirely.
        /// </summary>
        public void ClipLine(Rect clipRect, List<Point[]> result)
        {
            if (!Math2.RectIntersects(clipRect, Bounds))
            {
                return;
            }
            if (SubSegs.Count > 0)
            {
                foreach (var subSeg in SubSegs)
                {
                    subSeg.ClipLine(clipRect, result);
                }
            }
            else
            {
                // Leaves add their whole stored array, not cut at the rectangle, and the same
                // array instance is shared with the caller.
                result.Add(Points);
            }
        }

        #endregion

        #region ClipPoly

        private Point ShrinkPoint(Rect clipRect, Point point)
        {
            var x = point.X;
            var y = point.Y;
            // Clamps the point into clipRect on both axes.
            var nx = Math.Max(Math.Min(x, clipRect.Right), clipRect.Left);
            y = Math.Min(y, clipRect.Bottom);
            y = Math.Max(y, clipRect.Top);

            return new Point(nx, y);
        }

        public void ClipPolygon(Rect clipRect, Rect shrinkRect, List<Point> result)
        {
            // A node that misses the rectangle contributes only its clamped first and last points.
            // This drops its interior vertices while keeping the ring connected.
            if (!Math2.RectIntersects(clipRect, Bounds))
            {
                result.Add(ShrinkPoint(shrinkRect, Points[0]));
                result.Add(ShrinkPoint(shrinkRect, Points[Points.Length - 1]));
                return;
            }
            if (SubSegs.Count > 0)
            {
                foreach (var subSeg in SubSegs)
                {
                    subSeg.ClipPolygon(clipRect, shrinkRect, result);
                }
            }
            else
            {
                foreach (var point in Points)
                {
                    result.Add(ShrinkPoint(shrinkRect, point));
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// 用于线段快速裁剪的数据结构，一位多层次 
    /// </summary>
    public class IndexedLine2
    {
        // 线段根据分段点数来划分层次,256个点，2个点，1024个点，4个点，4096个点，8个点
        // 每一层对线段均分
        // 裁剪线段时从最高层(按点数排序)开始向低层裁剪，直到第一层
        // 第一层不再分割线段
        private Point[] _lodPoints;

        private SubLineSeg _rootSeg;

        /// <summary>
        /// points must hold at least one point, since BuildLodSeg reads the first one.
        /// </summary>
        public IndexedLine2(Point[] points)
        {
            _rootSeg = new SubLineSeg(0, points);
            BuildLodSeg();
        }

        private void BuildLodSeg()
        {
            // The thinning step is 1/512 of the larger side; bounds 1024 wide give 2. A point is
            // kept only when it moved at least that far in X or Y from the last kept point. The
            // first point is always kept; the last may be dropped.
            var minDistanceSq = Math.Max(_rootSeg.Bounds.Width, _rootSeg.Bounds.Height) / 512.0;
            var result = new List<Point>();
            var origPoints = _rootSeg.Points;
            var lastPoint = origPoints[0];
            result.Add(lastPoint);
            for (int i = 1; i < origPoints.Length; i++)
            {
                var point = origPoints[i];

                if (Math.Abs(point.X - lastPoint.X) >= minDistanceSq
                    || Math.Abs(point.Y - lastPoint.Y) >= minDistanceSq)
                {
                    result.Add(point);
                    lastPoint = point;
                }
            }
            _lodPoints = result.ToArray();
        }


        #region ClipLine

        public List<Point[]> ClipLine(Rect clipRect)
        {
            var result = new List<Point[]>();
            var lodThreshold = 0.2;
            // The tree is used only when clipRect is under 20% of the bounds on both axes. For
            // bounds of 1000×500, a 150×90 clip qualifies, while a 250×90 clip gets the thinned
            // points.
            if (clipRect.Width < _rootSeg.Bounds.Width * lodThreshold
                && clipRect.Height < _rootSeg.Bounds.Height * lodThreshold)
            {
                _rootSeg.ClipLine(clipRect, result);
                return result;
            }
            else
            {
                // The thinned array itself is returned, not a copy.
                result.Add(_lodPoints);
            }

            return result;
        }

        #endregion

        #region ClipPoly

        public Point[] ClipPoly(Rect clipRect)
        {
            var result = new List<Point>();
            var lodThreshold = 0.2;
            if (clipRect.Width < _rootSeg.Bounds.Width * lodThreshold
                && clipRect.Height < _rootSeg.Bounds.Height * lodThreshold)
            {
                // shrinkRect is centered on clipRect and spans four times its width and height.
                // Clip (100,100,50,20) gives center (125,110) and shrinkRect (25,70,200,80).
                var shrinkCenterX = clipRect.X + clipRect.Width * 0.5;
                var shrinkCenterY = clipRect.Y + clipRect.Height * 0.5;
                var shrinkFactor = 2.0;
                var shrinkW = clipRect.Width * shrinkFactor;
                var shrinkH = clipRect.Height * shrinkFactor;
                var shrinkRect = new Rect(shrinkCenterX - shrinkW, shrinkCenterY - shrinkH, shrinkW * 2, shrinkH * 2);
                _rootSeg.ClipPolygon(clipRect, shrinkRect, result);
                return result.ToArray();
            }
            else
            {
                // Unlike ClipLine, this returns a fresh copy of the thinned points.
                result.AddRange(_lodPoints);
            }

            return result.ToArray();
        }

        #endregion
    }
}
