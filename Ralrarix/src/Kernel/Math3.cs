/*
 * Static helpers for 3D geometry on Point3 and Vector3d values: distances between points,
 * polylines and segments, polyline length and triangle area, face normals and winding, and
 * intersections of lines with a sphere, with triangles and with a plane, plus quaternion rotation.
 * The polyline distance methods build a Segment3d for each consecutive pair of points and keep the
 * smallest result. The two-output versions also return where that minimum occurs, and the short
 * versions drop it. Triangle sets are flat arrays with three consecutive points per triangle, the
 * form read by Area, MakeTriangleNormalUp and IntersectRay. The class holds only constants, so
 * calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Mat;

namespace Ralrarix.Kernel
{
    public class Math3
    {
        private const int _x = 0;
        private const int _y = 1;
        private const int _z = 2;

        /// <summary>
        /// Returns the smallest distance to any segment and the closest point on it. With fewer
        /// than two points no segment exists: the result is double.MaxValue and distPoint is the
        /// origin.
        /// </summary>
        public static double DistancePL2(Point3 point, Point3[] points, out Point3 distPoint)
        {
            // distPoint is assigned before any return, as an out parameter must be, so callers get
            // a value even on null input.
            distPoint = new Point3();
            // A null array returns 0, while an empty or one-point array skips the loop and returns
            // double.MaxValue.
            if (points == null)
                return 0;
            double distance = double.MaxValue;
            Vector3d distVec = new Vector3d();

            // ToVector keeps double precision, matching the segment ends.
            Vector3d vec1 = ToVector(point);
            // Each pass takes the segment from points[i] to points[i+1]; strict less-than keeps
            // the earlier segment when distances tie.
            for (int i = 0; i < points.Length - 1; i++)
            {
                Segment3d segment = Segment3d.FromPoint(points[i], points[i + 1]);
                Vector3d result;
                double dist = Segment3d.DistancePS2(vec1, segment, out result);
                if (dist < distance)
                {
                    distance = dist;
                    distVec = result;
                }
            }
            distPoint = ToPoint(distVec);
            return distance;
        }

        /// <summary>
        /// Runs the same search as DistancePL2 but drops the closest point.
        /// </summary>
        public static double DistancePL(Point3 point, Point3[] points)
        {
            Point3 ptResult;
            return DistancePL2(point, points, out ptResult);
        }

        /// <summary>
        /// Compares every segment pair, O(n·m). Each line needs at least two points, or minSegment
        /// stays null and dereferencing it throws.
        /// </summary>
        public static double DistanceLL2(Point3[] points1, Point3[] points2, out List<Point3> distLinePoints)
        {
            distLinePoints = new List<Point3>();
            // Null on either side returns 0 with an empty list, before any segment is built.
            if (points1 == null || points2 == null)
                return 0;
            double distance = double.MaxValue;
            Segment3d minSegment = null;
            for(int i = 0; i < points1.Length - 1; i++)
            {
                Segment3d seg1 = Segment3d.FromPoint(points1[i], points1[i + 1]);
                for(int j = 0; j < points2.Length - 1; j++)
                {
                    Segment3d seg2 = Segment3d.FromPoint(points2[j], points2[j + 1]);

                    Segment3d distSegment;
                    // For the nearest pair found so far, distSegment is kept, and its Start and
                    // End become the two returned points.
                    double dist = Segment3d.DistanceSS2(seg1, seg2, out distSegment);
                    if(dist < distance)
                    {
                        distance = dist;
                        minSegment = distSegment;
                    }
                }
            }
            distLinePoints.Add(ToPoint(minSegment.Start));
            distLinePoints.Add(ToPoint(minSegment.End));

            return distance;
        }

        public static double DistanceLL(Point3[] points1, Point3[] points2)
        {
            List<Point3> distPoints;
            return DistanceLL2(points1, points2, out distPoints);
        }

        public static double DistancePP(Point3 pt1, Point3 pt2)
        {
            return Point3.Distance(pt1, pt2);
        }

        public static double Distance(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            return Math.Sqrt(
                (x1 - x2) * (x1 - x2) +
                (y1 - y2) * (y1 - y2) +
                (z1 - z2) * (z1 - z2));
        }

        public static double CalcLength(Point3[] points)
        {
            // Null returns 0. With one point or none the loop runs zero times, so the length is
            // also 0.
            if (points == null)
                return 0;
            double len = 0;
            {
                Point3 pt1, pt2;
                int count = points.Length;
                // Example: (0,0,0), (3,4,0), (3,4,12) gives 5 + 12 = 17.
                for (int i = 0; i < count - 1; i++)
                {
                    pt1 = points[i];
                    pt2 = points[i + 1];
                    len += Point3.Distance(pt1, pt2);
                }
            }

            return len;
        }

        /// <summary>
        /// Normalize works on the local copies, so the caller's points stay unchanged. The result
        /// is in degrees.
        /// </summary>
        public static double Angle(Point3 v1, Point3 v2)
        {
            // Acos yields [0, π], so the result lies in [0, 180] degrees; (1,0,0) and (0,1,0) give
            // Acos(0), which is 90.
            v1.Normalize();
            v2.Normalize();
            return Math2.ToDegrees(Math.Acos(Point3.Dot(v1, v2)));
        }

        //三角面的面积之和
        public static double Area(Point3[] triPoints)
        {
            // Null returns 0.
            if (triPoints == null)
                return 0;
            int count = triPoints.Length;
            // Trailing points that don't make a full triangle are ignored. For example, 7 points
            // gives 2 triangles.
            count = (count / 3) * 3; //三角面点数量，为3的倍数
            double area = 0;
            Vector3d p1 = new Vector3d();
            Vector3d p2 = new Vector3d();
            Vector3d p3 = new Vector3d();
            for (int i = 0; i < count; i += 3)
            {
                Point3 pt1 = triPoints[i];
                Point3 pt2 = triPoints[i + 1];
                Point3 pt3 = triPoints[i + 2];
                p1.X = pt1.X;
                p1.Y = pt1.Y;
                p1.Z = pt1.Z;

                p2.X = pt2.X;
                p2.Y = pt2.Y;
                p2.Z = pt2.Z;

                p3.X = pt3.X;
                p3.Y = pt3.Y;
                p3.Z = pt3.Z;

                // Half the cross-product length is the triangle's area.
                area += AreaInner(p1, p2, p3) * 0.5;
            }

            double factor = 1;
            // factor is 1, so the area is returned unscaled.
            factor *= factor;
            return area * factor;
        }

        /// <summary>
        /// Returns the length of the cross product of the two edges from a, which is twice the
        /// triangle's area; Area halves it. Example: (0,0,0), (2,0,0), (0,2,0) gives |(0,0,4)| = 4,
        /// so the area is 2.
        /// </summary>
        private static double AreaInner(Vector3d a, Vector3d b, Vector3d c)
        {
            var ab = b - a;
            var ac = c - a;
            return Vector3d.Cross(ab, ac).Length();
        }

        private static Point3 ToPoint(Vector3d v)
        {
            return new Point3(v.X, v.Y, v.Z);
        }

        public static Vector3d ToVector(Point3 point)
        {
            return new Vector3d(point.X, point.Y, point.Z);
        }

        #region 空间运算

        public static Point3[] PolygonToTriangles(Point3[] polyPoints)
        {
            return PolyMathHelper.PolygonToTriangles(polyPoints);
        }

        public static Point3[] MapPolygonToTriangles(ICoordSystem3 coordSystem, Point3[] mapPolyPoints)
        {
            // Triangulation runs in device coordinates, and the resulting points are converted
            // back to earth coordinates through the same coordSystem.
            var pts = coordSystem.EarthToDevicePoints(mapPolyPoints);
            return coordSystem.DeviceToEarthPoints(PolyMathHelper.PolygonToTriangles(pts));          
        }

        //样条，插入计算点
        public static Point3[] Spline(Point3[] controlPoints, int insertCount)
        {
            // Null input returns null.
            if (controlPoints == null)
                return null;

            // Caps the insert count at 50; smaller values pass through to the spline unchanged.
            if (insertCount > 50)
                insertCount = 50;

            Spline spline = new Spline();
            spline.SetControlPoints3(controlPoints, false);//控制点
            List<Point3> pcs;
            // The interpolated points come back through the out list, which is returned as an
            // array.
            spline.GetAllInterpolatePoints3(out pcs, insertCount);
            return pcs.ToArray();
        }

        /// <summary>
        /// Keeps or reverses each triangle's winding so its normal, cross(p3-p1, p2-p1) against the
        /// vertex-as-radius test, matches one outward orientation. The length must be a multiple of
        /// 3.
        /// </summary>
        public static Point3[] MakeTriangleNormalUp(Point3[] triPointsDevice)
        {
            List<Point3> pointsDevice = new List<Point3>();
            for (int i = 0; i < triPointsDevice.Length; i += 3)
            {
                Point3 p1, p2, p3;
                p1 = triPointsDevice[i];
                p2 = triPointsDevice[i + 1];
                p3 = triPointsDevice[i + 2];
                // Example: p1=(0,0,1), p2=(1,0,1), p3=(0,1,1) gives cross((0,1,0),(1,0,0)) =
                // (0,0,-1) and a dot of -1 with p1, so the triangle is kept in its given order.
                if (Point3.Dot(Point3.Cross(p3 - p1, p2 - p1), p1) < 0)
                {
                    pointsDevice.Add(p1);
                    pointsDevice.Add(p2);
                    pointsDevice.Add(p3);
                }
                else
                {
                    // Swapping the first and third vertices reverses the winding, and the middle
                    // vertex stays in place.
                    pointsDevice.Add(p3);
                    pointsDevice.Add(p2);
                    pointsDevice.Add(p1);
                }
            }
            return pointsDevice.ToArray();
        }

        //三点求法矢量
        public static void CalcNormal3P(Point3 pt1, Point3 pt2, Point3 pt3, double[] outv, bool autoUnit)
        {
            // outv must be allocated by the caller with at least three elements; the normal is
            // written into it.
            double[][] v = MemoryHelper.CreateArray2<double>(3, 3);
            v[0][0] = pt1.X;
            v[0][1] = pt1.Y;
            v[0][2] = pt1.Z;
            v[1][0] = pt2.X;
            v[1][1] = pt2.Y;
            v[1][2] = pt2.Z;
            v[2][0] = pt3.X;
            v[2][1] = pt3.Y;
            v[2][2] = pt3.Z;

            CalcNormal(v, outv, autoUnit);
        }

        //计算法线向量
        public static void CalcNormal(double[][] v, double[] outv, bool autoUnit)
        {
            double[] v1 = new double[3];
            double[] v2 = new double[3];

            // v1 = pt1 − pt2 and v2 = pt2 − pt3, and the normal is their cross product. Example:
            // (0,0,0), (1,0,0), (1,1,0) give v1=(-1,0,0), v2=(0,-1,0) and a normal of (0,0,1), so
            // points that run counterclockwise seen from +z give a normal toward +z.
            v1[0] = v[0][0] - v[1][0];
            v1[1] = v[0][1] - v[1][1];
            v1[2] = v[0][2] - v[1][2];

            v2[0] = v[1][0] - v[2][0];
            v2[1] = v[1][1] - v[2][1];
            v2[2] = v[1][2] - v[2][2];

            //计算叉积
            outv[0] = v1[1] * v2[2] - v1[2] * v2[1];
            outv[1] = v1[2] * v2[0] - v1[0] * v2[2];
            outv[2] = v1[0] * v2[1] - v1[1] * v2[0];

            // Without autoUnit the normal's length equals twice the triangle's area.
            if (autoUnit)
            {
                ReduceToUnit(outv);
            }
        }

        private static void ReduceToUnit(double[] vector)
        {
            double length;
            double v0, v1, v2;
            v0 = vector[0]; v1 = vector[1]; v2 = vector[2];

            length = (double)Math.Sqrt((v0 * v0 + v1 * v1 + v2 * v2)); //单位化
            // A degenerate triangle has a zero normal; dividing by 1 leaves it zero instead of
            // NaN.
            if (length == 0)
                length = 1;
            length = 1 / length;
            v0 *= length;
            v1 *= length;
            v2 *= length;
            vector[0] = v0; vector[1] = v1; vector[2] = v2;
        }

        /// <summary>两向量叉积</summary>
        public static void VectorCross(double[] dest, double[] v1, double[] v2)
        {
            // dest must be a different array from v1 and v2, because dest[0] is written before the
            // later components read v1[0] and v2[0].
            dest[0] = v1[1] * v2[2] - v1[2] * v2[1];
            dest[1] = v1[2] * v2[0] - v1[0] * v2[2];
            dest[2] = v1[0] * v2[1] - v1[1] * v2[0];
        }

        #endregion

        #region 相交

        //线与球面相交，取距离起点最近的点
        public static bool IntersectSphere(
            double x0, double y0, double z0, //起点
            double x1, double y1, double z1, //终点
            double r,
            out Point3 intersectPt)
        {
            intersectPt = new Point3();
            // The sphere is centered at the origin with radius r. A line of constant x can't use
            // the slope division below, so the axes are swapped, the call recurses, and the
            // result's axes are swapped back. The second branch handles lines where both x and y
            // are constant.
            if (x0 == x1 && y0 != y1)
            {
                Point3 p;
                bool hit = IntersectSphere(y0, x0, z0, y1, x1, z1, r, out p);
                intersectPt = new Point3(p.Y, p.X, p.Z);
                return hit;
            }
            if (x0 == x1 && z0 != z1)
            {
                Point3 p;
                bool hit = IntersectSphere(z0, y0, x0, z1, y1, x1, r, out p);
                intersectPt = new Point3(p.Z, p.Y, p.X);
                return hit;
            }
            // The line is written as y = y0 + a(x−x0) and z = z0 + b(x−x0), then substituted into
            // x²+y²+z²=r², which gives A·x² + B·x + C = 0.
            double a, b;
            // When all three coordinates match, a and b are 0, and the line is taken as parallel
            // to the x axis through the start point.
            if (x0 == x1)
            {
                a = b = 0;
            }
            else
            {
                a = (y1 - y0) / (x1 - x0);
                b = (z1 - z0) / (x1 - x0);
            }
            double y02 = y0 * y0;
            double z02 = z0 * z0;
            double d = a * a + b * b;
            double e = 2 * a * y0 + 2 * b * z0;
            double f = y02 + z02 - r * r;
            double A = 1 + d;
            double B = e - 2 * d * x0;
            double C = d * x0 * x0 - e * x0 + f;
            // Discriminant divided by 4A². A negative value means the line misses the sphere.
            double M = (B * B - 4 * A * C) / (4 * A * A);
            if (M < 0)
                return false;//无交点
            double Msqrt = Math.Sqrt(M);

            // The roots are −k ± Msqrt. Example: from (2,0,0) to (0,0,0) with r=1, a=b=0 gives
            // A=1, B=0, C=−1 and M=1. The roots are ±1, and 1 is nearer x0=2, so the result is
            // (1,0,0).
            double k = B / (2 * A);
            double x_Res1 = Msqrt - k;//交点1的x坐标
            double x_Res2 = -Msqrt - k;//交点2的x坐标

            // The root nearer x0 along x is chosen, not the one nearer in 3D, and either root may
            // lie behind the start point.
            double x;//选两者中与x0最近的，距观察者近
            if (Math.Abs(x0 - x_Res1) < Math.Abs(x0 - x_Res2))
                x = x_Res1;
            else
                x = x_Res2;

            double y = a * (x - x0) + y0;//根据x的值，求出对应y的值
            double z = b * (x - x0) + z0;//根据x的值，求出对应z的值

            intersectPt.X = x;
            intersectPt.Y = y;
            intersectPt.Z = z;

            return true;
        }

        //射线与三角面片求交，三角形顶点按逆时针顺序
        public static bool IntersectRay(Point3[] trianglePoints, Point3 pt1, Point3 pt2, out Point3 ptResult)
        {
            ptResult = new Point3();
            // Points beyond the last multiple of three are ignored, and fewer than three points
            // returns false.
            int cnt = trianglePoints.Length / 3;
            if (cnt <= 0)
            {
                return false;
            }
            var ray = new Segment3d(new Vector3d(pt1.X, pt1.Y, pt1.Z),
                                    new Vector3d(pt2.X, pt2.Y, pt2.Z));

            Vector3d res, v1, v2, v3;
            double minDistance = double.MaxValue;
            double dist;
            bool isCross = false;
            int index = 0;
            // index advances by three per triangle, so triangle i uses points 3i to 3i+2.
            for (int i = 0; i < cnt; i++)
            {
                Point3 temp;
                temp = trianglePoints[index];
                v1.X = temp.X;
                v1.Y = temp.Y;
                v1.Z = temp.Z;
                index++;

                temp = trianglePoints[index];
                v2.X = temp.X;
                v2.Y = temp.Y;
                v2.Z = temp.Z;
                index++;

                temp = trianglePoints[index];
                v3.X = temp.X;
                v3.Y = temp.Y;
                v3.Z = temp.Z;
                index++;

                // Each hit is measured from pt1, and only the nearest is kept, so triangle order
                // matters only for ties, where the earlier triangle wins.
                if (ray.IntersectsTriangle(v1, v2, v3, out res))
                {
                    dist = Point3.DistanceDouble(pt1.X, pt1.Y, pt1.Z, res.X, res.Y, res.Z);
                    if (dist < minDistance)
                    {
                        ptResult.X = res.X;
                        ptResult.Y = res.Y;
                        ptResult.Z = res.Z;

                        minDistance = dist;
                        isCross = true;
                    }
                }
            }
            return isCross;
        }

        //射线与面方法求交，索引方式传入面集
        public static bool IntersectRayIndexed(List<Point3> trianglePoints,
            List<int> indices, Point3 pt1, Point3 pt2, out Point3 ptResult)
        {
            ptResult = new Point3();
            // Each triple of indices names one triangle's vertices in trianglePoints; leftover
            // indices past the last full triple are ignored.
            int cnt = indices.Count / 3;
            if (cnt <= 0)
            {
                return false;
            }
            var ray = new Segment3d(new Vector3d(pt1.X, pt1.Y, pt1.Z),
                                    new Vector3d(pt2.X, pt2.Y, pt2.Z));

            Vector3d res, v1, v2, v3;
            double minDistance = double.MaxValue;
            double dist;
            bool isCross = false;
            int index = 0;
            for (int i = 0; i < cnt; i++)
            {
                Point3 temp;
                temp = trianglePoints[indices[index]];
                v1.X = temp.X;
                v1.Y = temp.Y;
                v1.Z = temp.Z;

                temp = trianglePoints[indices[index + 1]];
                v2.X = temp.X;
                v2.Y = temp.Y;
                v2.Z = temp.Z;

                temp = trianglePoints[indices[index + 2]];
                v3.X = temp.X;
                v3.Y = temp.Y;
                v3.Z = temp.Z;

                index += 3;

                if (ray.IntersectsTriangle(v1, v2, v3, out res))
                {
                    dist = Point3.DistanceDouble(pt1.X, pt1.Y, pt1.Z, res.X, res.Y, res.Z);
                    if (dist < minDistance)
                    {
                        ptResult.X = res.X;
                        ptResult.Y = res.Y;
                        ptResult.Z = res.Z;

                        minDistance = dist;
                        isCross = true;
                    }
                }
            }
            return isCross;
        }

        /// <summary>平面求交</summary>
        public static bool Plane(Vector3d u, Vector3d v, Plane3d p, out Vector3d isect, out double dist) //u，v为射线端点
        {
            double denom;
            Vector3d sect = u - v;

            // A zero dot product means the segment is parallel to the plane.
            denom = Vector3d.Dot(p.Normal, sect);
            if (denom == 0)
            {
                dist = 0;
                isect = v;
                return false;
            }
            // dist is the fraction from u toward v. Values within [0,1], plus a 1e-13 tolerance,
            // lie on the segment.
            dist = (Vector3d.Dot(p.Normal, u) + p.D) / denom;
            if (dist < -0.0000000000001 || dist > 1.0000000000001)
            {
                isect = new Vector3d(0);
                return false;
            }

            // Moves from u toward v by the fraction dist, the same parametrization that dist was
            // solved for.
            isect = u + sect.Invert() * dist;
            return true;
        }
        #endregion

        #region 四元数
        /// <summary>
        /// Computes q·v·q⁻¹ using the conjugate as the inverse, which is valid only for a unit
        /// quaternion.
        /// </summary>
        public static Vector3d RotateVector(Quaternion3d rotateQ, Vector3d vec)
        {
            Quaternion3d invQ = new Quaternion3d(-rotateQ.X, -rotateQ.Y, -rotateQ.Z, rotateQ.W); ;
            // The vector becomes a quaternion with w = 0 so it can be multiplied by the rotation.
            Quaternion3d ptQ = new Quaternion3d(
                vec.X,
                vec.Y,
                vec.Z,
                0);
            // Quaternion multiplication is not commutative: q·v must come first and the conjugate
            // second, and reversing them gives the inverse rotation.
            ptQ = rotateQ * ptQ;
            ptQ *= invQ;

            return new Vector3d(ptQ.X, ptQ.Y, ptQ.Z);
        }
        #endregion
    }
}
