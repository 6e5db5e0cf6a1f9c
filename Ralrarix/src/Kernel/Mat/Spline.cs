/*
 * Catmull-Rom interpolation through a stored list of control points. SetControlPoints3 must run
 * first to copy the points and set whether the curve is closed. GetAllInterpolatePoints3 then
 * walks each segment and takes four neighbours through GetControlPoint. That method wraps indices
 * for a closed curve and repeats the end points for an open one.
 */
using System.Collections.Generic;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 样条曲线 (Catmull-Rom)，曲线经过所有控制点
    /// </summary>
    public class Spline
    {
        private List<Point3> _controlPoints = new List<Point3>();
        private bool _isClosed;

        public Spline()
        {
        }

        /// <summary>
        /// 设置控制点；closed 为 true 时末点与首点之间也连成曲线
        /// </summary>
        public void SetControlPoints3(Point3[] points, bool closed)
        {
            // A new list replaces the old one, so earlier points are dropped, and null gives an
            // empty curve.
            _controlPoints = new List<Point3>();
            if (points != null)
            {
                _controlPoints.AddRange(points);
            }
            _isClosed = closed;
        }

        /// <summary>
        /// 取插值点：每段输出段首控制点及 insertCount 个插入点，最后补上末点(闭合时为首点)
        /// </summary>
        public void GetAllInterpolatePoints3(out List<Point3> points, int insertCount)
        {
            // The output holds segCount * (insertCount + 1) + 1 points. For example, 3 open points
            // with insertCount 2 give 2 * 3 + 1 = 7 points, and the same points closed give 3 * 3
            // + 1 = 10, ending on the first point again.
            points = new List<Point3>();
            int count = _controlPoints.Count;
            if (count == 0)
                return;
            if (count == 1)
            {
                points.Add(_controlPoints[0]);
                return;
            }
            if (insertCount < 0)
                insertCount = 0;

            int segCount = _isClosed ? count : count - 1;
            for (int i = 0; i < segCount; i++)
            {
                Point3 p0 = GetControlPoint(i - 1);
                Point3 p1 = GetControlPoint(i);
                Point3 p2 = GetControlPoint(i + 1);
                Point3 p3 = GetControlPoint(i + 2);

                points.Add(p1);
                for (int k = 1; k <= insertCount; k++)
                {
                    // t runs strictly between 0 and 1, because the ends are already output as
                    // control points; insertCount 2 gives t = 1/3 and 2/3.
                    double t = (double)k / (insertCount + 1);
                    points.Add(CatmullRom(p0, p1, p2, p3, t));
                }
            }
            points.Add(GetControlPoint(segCount));
        }

        //开放曲线两端重复端点，闭合曲线首尾循环
        private Point3 GetControlPoint(int index)
        {
            int count = _controlPoints.Count;
            if (_isClosed)
            {
                // The double modulo keeps negative indices in range: with count 4, -1 becomes 3
                // and 5 becomes 1.
                index = ((index % count) + count) % count;
            }
            else if (index < 0)
            {
                index = 0;
            }
            else if (index >= count)
            {
                index = count - 1;
            }
            return _controlPoints[index];
        }

        private static Point3 CatmullRom(Point3 p0, Point3 p1, Point3 p2, Point3 p3, double t)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            return new Point3(
                CatmullRom(p0.X, p1.X, p2.X, p3.X, t, t2, t3),
                CatmullRom(p0.Y, p1.Y, p2.Y, p3.Y, t, t2, t3),
                CatmullRom(p0.Z, p1.Z, p2.Z, p3.Z, t, t2, t3));
        }

        private static double CatmullRom(double v0, double v1, double v2, double v3, double t, double t2, double t3)
        {
            // The result is v1 at t = 0 and v2 at t = 1, so the curve passes through the control
            // points. Example: values 0, 1, 2, 3 at t = 0.5 give 1.5.
            return 0.5 * ((2 * v1) +
                (-v0 + v2) * t +
                (2 * v0 - 5 * v1 + 4 * v2 - v3) * t2 +
                (-v0 + 3 * v1 - 3 * v2 + v3) * t3);
        }
    }
}
