/*
 * Triangulates a simple polygon, which may lie on a tilted plane in 3D, by ear clipping. The
 * points are projected onto the coordinate plane that best faces the Newell normal, and the
 * working index order is made counter-clockwise in that projection. Ears are then clipped until
 * three vertices remain. Cross and IsEar read only the projected u and v arrays, while output
 * triangles always use the original 3D points.
 */
using System;
using System.Collections.Generic;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 多边形三角剖分(耳切法)
    /// </summary>
    public static class PolyMathHelper
    {
        /// <summary>
        /// 将一个简单多边形(可以是空间平面上的，首尾可重复)剖分为三角形，
        /// 返回三个点一组的三角形点列，三角形的绕向与多边形一致；少于三点返回空数组
        /// </summary>
        public static Point3[] PolygonToTriangles(Point3[] polyPoints)
        {
            var result = new List<Point3>();
            if (polyPoints == null)
                return result.ToArray();

            int count = polyPoints.Length;
            // A repeated closing point is dropped only when more than three points are given, so a
            // three-point input keeps all three points.
            if (count > 3 && polyPoints[0].Equals(polyPoints[count - 1]))
                count--;
            if (count < 3)
                return result.ToArray();

            // Newell 法求多边形法向，按法向最大分量投影到平面上
            double nx = 0, ny = 0, nz = 0;
            // Each Newell sum is twice the signed area projected on one coordinate plane. For
            // example, the square (0,0,0), (1,0,0), (1,1,0), (0,1,0) gives nz = 2 and nx = ny = 0.
            for (int i = 0; i < count; i++)
            {
                Point3 cur = polyPoints[i];
                Point3 next = polyPoints[(i + 1) % count];
                nx += (cur.Y - next.Y) * (cur.Z + next.Z);
                ny += (cur.Z - next.Z) * (cur.X + next.X);
                nz += (cur.X - next.X) * (cur.Y + next.Y);
            }
            double[] us = new double[count];
            double[] vs = new double[count];
            double ax = Math.Abs(nx), ay = Math.Abs(ny), az = Math.Abs(nz);
            for (int i = 0; i < count; i++)
            {
                Point3 pt = polyPoints[i];
                // The axis with the largest normal component is dropped, which keeps the
                // projection from collapsing; ties prefer X, then Y. The pairs (Y,Z), (Z,X) and
                // (X,Y) are cyclic, so the orientation in the projection follows the sign of that
                // component.
                if (ax >= ay && ax >= az)
                {
                    us[i] = pt.Y; vs[i] = pt.Z;
                }
                else if (ay >= az)
                {
                    us[i] = pt.Z; vs[i] = pt.X;
                }
                else
                {
                    us[i] = pt.X; vs[i] = pt.Y;
                }
            }

            // 投影后统一为逆时针
            double area = 0;
            // The shoelace sum is twice the signed area, and it is positive for a
            // counter-clockwise order; the square above gives 2.
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                area += us[i] * vs[j] - us[j] * vs[i];
            }
            bool reversed = area < 0;
            var indices = new List<int>();
            // When reversed, the indices run from count-1 down to 0, but they still index the
            // original arrays.
            for (int i = 0; i < count; i++)
            {
                indices.Add(reversed ? count - 1 - i : i);
            }

            // guard counts the vertices rejected in a row since the last clip, and cur2 is a
            // position in indices, not a vertex number.
            int guard = 0;
            int cur2 = 0;
            while (indices.Count > 3)
            {
                int n = indices.Count;
                int ia = indices[(cur2 + n - 1) % n];
                int ib = indices[cur2 % n];
                int ic = indices[(cur2 + 1) % n];
                // 转了一整圈没有找到耳朵(退化多边形)时，强制切掉当前顶点
                if (IsEar(us, vs, indices, ia, ib, ic) || guard >= n)
                {
                    // After n rejections in a row the current vertex is clipped anyway, so every
                    // round removes one index and the loop ends.
                    AddTriangle(result, polyPoints, ia, ib, ic, reversed);
                    indices.RemoveAt(cur2 % n);
                    // After removal the next vertex moves into position cur2, so the scan resumes
                    // there; the modulo covers removal at the last position.
                    cur2 = cur2 % indices.Count;
                    guard = 0;
                }
                else
                {
                    cur2 = (cur2 + 1) % n;
                    guard++;
                }
            }
            // Each clip removes one index, so the result always holds count - 2 triangles, that is
            // 3 * (count - 2) points.
            AddTriangle(result, polyPoints, indices[0], indices[1], indices[2], reversed);
            return result.ToArray();
        }

        private static void AddTriangle(List<Point3> result, Point3[] points, int ia, int ib, int ic, bool reversed)
        {
            // Triangles are found in the counter-clockwise working order, so a clockwise input has
            // each triangle flipped back to its own winding.
            if (reversed)
            {
                result.Add(points[ic]);
                result.Add(points[ib]);
                result.Add(points[ia]);
            }
            else
            {
                result.Add(points[ia]);
                result.Add(points[ib]);
                result.Add(points[ic]);
            }
        }

        private static double Cross(double[] us, double[] vs, int ia, int ib, int ic)
        {
            // This is the z of (b - a) x (c - a) in the u, v plane, positive for a
            // counter-clockwise turn; a = (0,0), b = (1,0), c = (0,1) gives 1.
            return (us[ib] - us[ia]) * (vs[ic] - vs[ia]) - (vs[ib] - vs[ia]) * (us[ic] - us[ia]);
        }

        private static bool IsEar(double[] us, double[] vs, List<int> indices, int ia, int ib, int ic)
        {
            // 凹点不是耳朵
            if (Cross(us, vs, ia, ib, ic) <= 0)
                return false;
            foreach (int ip in indices)
            {
                if (ip == ia || ip == ib || ip == ic)
                    continue;
                // Vertices that coincide with a corner of the candidate triangle are skipped, so
                // repeated points do not block their own ear.
                if (us[ip] == us[ia] && vs[ip] == vs[ia] ||
                    us[ip] == us[ib] && vs[ip] == vs[ib] ||
                    us[ip] == us[ic] && vs[ip] == vs[ic])
                    continue;
                // 其它顶点在三角形内(含边界)则不是耳朵
                if (Cross(us, vs, ia, ib, ip) >= 0 &&
                    Cross(us, vs, ib, ic, ip) >= 0 &&
                    Cross(us, vs, ic, ia, ip) >= 0)
                    return false;
            }
            return true;
        }
    }
}
