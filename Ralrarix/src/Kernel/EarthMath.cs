/*
 * Geodetic helpers for a spherical earth, with X as longitude and Y as latitude in degrees.
 * Distance returns the great-circle distance in meters, and the length, nearest-vertex and area
 * routines are built on it. Buffering happens in a flat local frame: points become meter offsets
 * around a reference point, PolygonMath buffers them, and they are turned back into degrees around
 * the same reference, so projection and unprojection must share that center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralrarix.Ext.MathLib;

namespace Ralrarix.Kernel
{
    public class EarthMath
    {
        /// <summary>
        /// Every distance and area here treats the earth as a sphere of this radius in meters.
        /// </summary>
        private static double earthRadius = 6.378137e6; //地球赤道半径

        private static double earthEquatorLen = earthRadius * 2 * Math.PI;
        /// <summary>
        /// About 8.98e-6 degrees per meter, from a circumference of roughly 40,075 km; it is also
        /// used for latitude, treating a meridian degree as equal in length to an equatorial one.
        /// </summary>
        private static double earthEquatorDegreePerMeter = 360 / earthEquatorLen; //赤道纬度每米的度数

        public static double LatitudePerMeter()
        {
            return earthEquatorDegreePerMeter;
        }

        public static double LongitudePerMeter(double latitudeDegree)
        {
            // Meridians converge by cos(latitude). At 60° the factor is 0.5, so one meter spans
            // twice as many longitude degrees as at the equator.
            double narrowness = Math.Cos(Math2.ToRadians(latitudeDegree));
            // At ±90° the cosine is zero in theory (about 6e-17 in doubles) and the division would
            // give a huge value, so the equatorial value is used instead. Near the poles the result
            // still grows without bound.
            if (Math2.NearZero(narrowness))
            {
                narrowness = 1;
            }
            return earthEquatorDegreePerMeter / narrowness; //经度每米的度数
        }

        public static double DistancePP(Point pt1, Point pt2)
        {
            return Distance(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        public static double DistancePL(Point pt, Point[] linePoints)
        {
            // Starting at MaxValue means any real distance replaces it, and an empty array returns
            // MaxValue. Only vertices are compared, not points along the segments.
            double distance = double.MaxValue;
            foreach (var end in linePoints)
            {
                double dist = Distance(pt.X, pt.Y, end.X, end.Y);
                if (dist < distance)
                    distance = dist;
            }
            
            return distance;
        }

        /// <summary>
        /// Spherical law of cosines; the result is in meters.
        /// </summary>
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            double DLA;
            var MAA = Math2.ToRadians(y1);
            var MAB = Math2.ToRadians(y2);
            DLA = Math2.ToRadians(Math.Abs(x1 - x2));
            double C, C1;
            C1 = Math.Cos(MAA) * Math.Cos(MAB) * Math.Cos(DLA) + Math.Sin(MAA) * Math.Sin(MAB);
            // Rounding can push the cosine just past ±1 for identical or antipodal points, and
            // Acos would then return NaN.
            if (C1 > 1)
                C1 = 1;
            else if (C1 < -1)
                C1 = -1;
            C = Math.Acos(C1);
            return earthRadius * C;
        }

        public static double CalcLength(Point[] points)
        {
            double len = 0;
            // With fewer than two points the loop does not run and the length is 0.
            for (var i = 0; i < points.Length - 1; i++)
            {
                len += Distance(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y);
            }

            return len;
        }

        public static double CalcArea(Point[] points)
        {
            if (points == null || points.Length < 3)
                return 0;

            int n = points.Length;

            //三角剖分法
            double originX = points[0].X;
            double originY = points[0].Y;
            double sumArea = 0;

            {
                double a, b, c;
                // The polygon is split into a fan from the first vertex, so square ABCD gives
                // triangles ABC and ACD. Each triangle's size comes from its three great-circle
                // edge lengths. Its sign comes from the planar signed area in degrees, so
                // triangles that fold outside a concave polygon are subtracted. The final absolute
                // value makes vertex order irrelevant.
                for (var i = 1; i <= n - 2; i++)
                {
                    var p1 = points[i];
                    var p2 = points[i + 1];

                    double projArea = (originX * (p1.Y - p2.Y) + p1.X * (p2.Y - originY) + p2.X * (originY - p1.Y)) * 0.5;
                    a = Distance(originX, originY,  p1.X, p1.Y);
                    b = Distance(originX, originY, p2.X, p2.Y);
                    c = Distance(p1.X, p1.Y, p2.X, p2.Y);

                    double tirArea = Math2.CalcAreaFromEdge(a, b, c);
                    if (projArea < 0)
                        tirArea = -tirArea;

                    sumArea += tirArea;
                }
            }
            return Math.Abs(sumArea);
        }

        public static double CalcAngle(double x1, double y1, double x2, double y2)
        {
            double fTemp;
            double fCosB = (double)Math.Cos(Math2.ToRadians(y1));
            fTemp = (double)Math.Atan2((y2 - y1), fCosB * (x2 - x1));
            // Atan2 gives an angle counterclockwise from east. Negative results are shifted by 2π,
            // so due north gives π/2, due south 3π/2, and due east or an identical point gives 2π.
            if (fTemp > 0)
                return fTemp;
            else return (double)(Math.PI * 2 + fTemp);
        }

        //平面距离坐标，非地理坐标
        private static Point[] ProjectPointsIsoDistance(Point center, Point[] points)
        {
            if (points == null || points.Length == 0)
                return null;

            // The reciprocals turn degree offsets into meters east and north. The longitude scale
            // is fixed at the center's latitude, so points far from the center in latitude are
            // scaled less accurately.
            double narrowness = 1 / LongitudePerMeter(center.Y);
            double erosion = 1 / LatitudePerMeter();

            var newPoints = new List<Point>();

            foreach (Point pt in points)
            {
                double dx = pt.X - center.X;
                double dy = pt.Y - center.Y;

                newPoints.Add(new Point(dx * narrowness, dy * erosion));
            }
            return newPoints.ToArray();
        }

        private static Point[] UnProjectPointsIsoDistance(Point center, Point[] points)
        {
            if (points == null || points.Length == 0)
                return null;

            //1米个经纬度
            double narrowness = LongitudePerMeter(center.Y);
            double erosion = LatitudePerMeter();

            var newPoints = new List<Point>();
            foreach (var ped in points)
            {
                double x = ped.X;
                double y = ped.Y;

                // This reverses ProjectPointsIsoDistance for the same center: meter offsets become
                // degrees and are added back onto the center.
                newPoints.Add(new Point(center.X + x * narrowness, center.Y + y * erosion));
            }

            return newPoints.ToArray();
        }

        public static Point[] Buffer(Point[] points, double radius, bool isRoundJoin = true, bool isRoundEnd = true)
        {
            // The first vertex is the projection center, so points must be non-empty. Radius is in
            // meters because the projected frame is in meters.
            var pic = ProjectPointsIsoDistance(points[0], points);
            var pic2 = PolygonMath.Buffer(pic, radius, false, true, false);

            return UnProjectPointsIsoDistance(points[0], pic2);
        }

        public static Point[] BufferPoly(Point[] points, double radius)
        {
            var pic = ProjectPointsIsoDistance(points[0], points);
            var pic2 = PolygonMath.Buffer(pic, radius, true, true, true);

            return UnProjectPointsIsoDistance(points[0], pic2);
        }

        public static Point[] BufferPoint(Point center, double radius)
        {
            // Projecting the center around itself gives (0,0), so the buffer is built around the
            // local origin.
            var pic = ProjectPointsIsoDistance(center, new List<Point>() { center }.ToArray())[0];
            var pic2 = PolygonMath.BufferPoint(pic, radius);

            return UnProjectPointsIsoDistance(center, pic2);
        }
    }
}
