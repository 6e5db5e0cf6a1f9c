/*
 * Mutable 3D segment from Start to End with closest-point queries and a triangle intersection
 * test. Every routine writes points as Start + t * (End - Start) and clamps t to [0, 1] so results
 * stay on the segment. Zero-length segments are handled as points instead of being divided by.
 */
using System;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 三维线段：点到线段、线段到线段的最近距离，线段与三角形求交
    /// </summary>
    public class Segment3d
    {
        public Vector3d Start;
        public Vector3d End;

        public Segment3d(Vector3d start, Vector3d end)
        {
            Start = start;
            End = end;
        }

        public static Segment3d FromPoint(Point3 pt1, Point3 pt2)
        {
            return new Segment3d(new Vector3d(pt1.X, pt1.Y, pt1.Z), new Vector3d(pt2.X, pt2.Y, pt2.Z));
        }

        /// <summary>
        /// 点到线段的最近距离，closest 为线段上的最近点
        /// </summary>
        public static double DistancePS2(Vector3d point, Segment3d segment, out Vector3d closest)
        {
            Vector3d d = segment.End - segment.Start;
            double len2 = Vector3d.Dot(d, d);
            // t stays 0 for a zero-length segment, so closest is Start.
            double t = 0;
            if (len2 > 0)
            {
                // Example: segment (0,0,0)-(2,0,0) with point (1,1,0) gives len2 = 4, t = 0.5,
                // closest (1,0,0) and distance 1. Point (3,1,0) gives t = 1.5, clamped to 1, so
                // closest is End.
                t = Vector3d.Dot(point - segment.Start, d) / len2;
                if (t < 0)
                    t = 0;
                else if (t > 1)
                    t = 1;
            }
            closest = segment.Start + d * t;
            return (point - closest).Length();
        }

        /// <summary>
        /// 两线段间的最近距离，shortest 为连接两线段最近点的线段(起点在 seg1 上，终点在 seg2 上)
        /// </summary>
        public static double DistanceSS2(Segment3d seg1, Segment3d seg2, out Segment3d shortest)
        {
            // a and e are squared lengths, and s and t are the parameters of the closest points on
            // seg1 and seg2.
            Vector3d d1 = seg1.End - seg1.Start;
            Vector3d d2 = seg2.End - seg2.Start;
            Vector3d r = seg1.Start - seg2.Start;
            double a = Vector3d.Dot(d1, d1);
            double e = Vector3d.Dot(d2, d2);
            double f = Vector3d.Dot(d2, r);
            double s, t;

            if (a <= 0 && e <= 0)
            {
                // 两线段都退化为点
                s = t = 0;
            }
            else if (a <= 0)
            {
                // seg1 is a point here, so it is projected onto seg2, and f / e is that
                // projection's parameter.
                s = 0;
                t = Clamp01(f / e);
            }
            else
            {
                double c = Vector3d.Dot(d1, r);
                if (e <= 0)
                {
                    t = 0;
                    s = Clamp01(-c / a);
                }
                else
                {
                    double b = Vector3d.Dot(d1, d2);
                    // denom is |d1|²|d2|² - (d1·d2)², which is zero for parallel directions.
                    double denom = a * e - b * b;
                    // 平行时取 seg1 的起点
                    s = denom != 0 ? Clamp01((b * f - c * e) / denom) : 0;
                    // t is the best parameter on seg2 for the chosen s. If it leaves [0,1], t is
                    // clamped and s is recomputed for that end. Example: (-1,0,0)-(1,0,0) against
                    // (0,-1,1)-(0,1,1) gives s = t = 0.5 and distance 1.
                    t = (b * s + f) / e;
                    if (t < 0)
                    {
                        t = 0;
                        s = Clamp01(-c / a);
                    }
                    else if (t > 1)
                    {
                        t = 1;
                        s = Clamp01((b - c) / a);
                    }
                }
            }

            Vector3d c1 = seg1.Start + d1 * s;
            Vector3d c2 = seg2.Start + d2 * t;
            shortest = new Segment3d(c1, c2);
            return (c1 - c2).Length();
        }

        /// <summary>
        /// 线段(Start 到 End)与三角形求交 (Möller–Trumbore)，两面都算；hit 为交点
        /// </summary>
        public bool IntersectsTriangle(Vector3d v1, Vector3d v2, Vector3d v3, out Vector3d hit)
        {
            hit = new Vector3d();
            Vector3d dir = End - Start;
            Vector3d edge1 = v2 - v1;
            Vector3d edge2 = v3 - v1;
            // Only an exact zero determinant is rejected, so both front and back faces, with
            // positive or negative det, are hit.
            Vector3d p = Vector3d.Cross(dir, edge2);
            double det = Vector3d.Dot(edge1, p);
            // 与三角形平面平行
            if (det == 0)
                return false;
            double invDet = 1.0 / det;
            Vector3d s = Start - v1;
            // u and v are the barycentric weights of v2 and v3; the point counts as inside, edges
            // included, when u >= 0, v >= 0 and u + v <= 1.
            double u = Vector3d.Dot(s, p) * invDet;
            if (u < 0 || u > 1)
                return false;
            Vector3d q = Vector3d.Cross(s, edge1);
            double v = Vector3d.Dot(dir, q) * invDet;
            if (v < 0 || u + v > 1)
                return false;
            // t is the fraction along Start to End, and limiting it to [0, 1] makes this a segment
            // test rather than a ray test.
            double t = Vector3d.Dot(edge2, q) * invDet;
            if (t < 0 || t > 1)
                return false;
            hit = Start + dir * t;
            return true;
        }

        private static double Clamp01(double v)
        {
            if (v < 0)
                return 0;
            if (v > 1)
                return 1;
            return v;
        }
    }
}
