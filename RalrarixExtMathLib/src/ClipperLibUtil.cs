/*
 * Runs polygon intersection and buffering through the Clipper library by moving WPF double points
 * into 64-bit integer space and back. IntPointArray subtracts a base point (the first input point
 * unless one is given), scales by 1e9 and truncates; results are scaled down and shifted back with
 * the same base. ClipPolygon and Buffer both build integer paths this way, run Clipper, then
 * convert every non-empty result path back to points.
 */
using ClipperLib;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.Ext.MathLib.Interface
{
    class IntPointArray {
        const double long64Ratio = 1e9;
        const double long64RatioRevser = 1e-9;

        public readonly Point BasePt;
        public readonly List<IntPoint> Points;

        /// <summary>
        /// With an empty array the constructor returns early, so Points stays empty and BasePt
        /// keeps its default (0,0).
        /// </summary>
        public IntPointArray(Point[] points, Point? basePoint = null) {
            Points = new List<IntPoint>();

            if(points.Length == 0) {
                return;
            }
            if(basePoint != null) {
                BasePt = basePoint.Value;
            }
            else {
                BasePt = points[0];
            }
            foreach(var p in points) {
                Points.Add(FromPoint2D(p, BasePt.X, BasePt.Y));
            }
        }

        public static Point[] ToPoints(List<IntPoint> intPoints, Point basePoint) {
            List<Point> result = new List<Point>();
            
            foreach(var ptInt in intPoints) {
                result.Add(FromIntPoint(ptInt, basePoint.X, basePoint.Y));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Scales a length with the same 1e9 factor as the coordinates. No base is subtracted
        /// because it is a distance. For example, 0.5 becomes 5e8.
        /// </summary>
        public double ToIntLength(double srcLen) {
            return srcLen * long64Ratio;
        }
        static IntPoint FromPoint2D(Point pt, double baseX = 0.0, double baseY = 0.0) {
            // The cast truncates toward zero, so each coordinate loses up to 1e-9. Offsets beyond
            // about 9.2e9 units exceed the range of long.
            var x64 = (long)((pt.X - baseX) * long64Ratio);
            var y64 = (long)((pt.Y - baseY) * long64Ratio);
            return new IntPoint(x64, y64);
        }
        /// <summary>
        /// Reverses FromPoint2D. For example, X = 1500000000 with baseX = 2 gives 1.5 + 2 = 3.5.
        /// </summary>
        static Point FromIntPoint(IntPoint ptInt, double baseX = 0.0, double baseY = 0.0) {
            var x = (double)ptInt.X;
            var y = (double)ptInt.Y;
            x = x * long64RatioRevser;
            y = y * long64RatioRevser;
            var retX = x + baseX;
            var retY = y + baseY;
            return new Point(retX, retY);
        }
    }

    class ClipperLibUtil {
        const int BufferDivCount = 500;

        public static void ClipPolygon(Point[] polygonSrc, Point[] polygonClip, out List<Point[]> resultPolygons) {
            resultPolygons = new List<Point[]>();
            if(polygonSrc.Length < 3 || polygonClip.Length < 3) {
                return;
            }
            var path = new List<IntPoint>();
            var clip = new List<IntPoint>();
            var sol = new List<List<IntPoint>>();
            var intArray = new IntPointArray(polygonSrc, null);
            // The clip polygon reuses the subject's base point so both paths share one integer
            // frame. Otherwise their offsets would not line up.
            var clipArray = new IntPointArray(polygonClip, intArray.BasePt);
            path.AddRange(intArray.Points);
            clip.AddRange(clipArray.Points);
            Clipper cpr = new Clipper(0);
            cpr.AddPath(path, PolyType.ptSubject, true);
            cpr.AddPath(clip, PolyType.ptClip, true);
            // Both paths use even-odd fill. The solution can hold zero, one or several polygons.
            cpr.Execute(ClipType.ctIntersection, sol, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);
            
            resultPolygons = ConvertPolygons(sol, intArray.BasePt);
        }

        private static List<Point[]> ConvertPolygons(List<List<IntPoint>> sol, Point basePoint) {
            List<Point[]> resultPolygons = new List<Point[]>();
            var count = sol.Count;
            for(int i = 0; i < count; i++) {
                var ptList = sol[i];
                // Empty paths from Clipper are dropped rather than returned as empty arrays.
                if(ptList.Count > 0) {
                    resultPolygons.Add(IntPointArray.ToPoints(ptList, basePoint));
                }
            }
            return resultPolygons;
        }

        public static List<Point[]> Buffer(Point[] points, double radius, bool isClosed, bool isRoundJoin = true, bool isRoundEnd = true) {
            List<Point[]> resultPolygons = new List<Point[]>();
            // A non-positive radius or missing input yields an empty list instead of an exception.
            if(radius <= 0 || points == null) {
                return resultPolygons;
            }
            if(isClosed && points.Length < 3) {
                return resultPolygons;
            }
            if(!isClosed && points.Length < 2) {
                return resultPolygons;
            }

            var path = new List<IntPoint>();
            var sol = new List<List<IntPoint>>();
            var intArray = new IntPointArray(points, null);
            path.AddRange(intArray.Points);
            // For closed paths isRoundEnd is ignored, since etClosedPolygon has no ends.
            EndType endType = isClosed ? EndType.etClosedPolygon : (isRoundEnd ? EndType.etOpenRound : EndType.etOpenSquare);
            JoinType joinType = isRoundJoin ? JoinType.jtRound : JoinType.jtSquare;

            var radiusInt = intArray.ToIntLength(radius);
            // Miter limit 2.0; the arc tolerance is a five-hundredth of the scaled radius. For
            // example, a radius of 1 gives 1e9 and a tolerance of 2e6 integer units (0.002 in
            // source units).
            ClipperOffset offset = new ClipperOffset(2.0, radiusInt/ BufferDivCount);
            offset.AddPath(path, joinType, endType);
            // A positive delta grows the shape outward by the radius.
            offset.Execute(ref sol, radiusInt);


            
            resultPolygons = ConvertPolygons(sol, intArray.BasePt);
           
            return resultPolygons;
        }
    }
}
