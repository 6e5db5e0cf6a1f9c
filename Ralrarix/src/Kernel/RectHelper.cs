/*
 * Provides geometry helpers for WPF Rect values and Box, an axis-aligned 3D bounding box built
 * from two Point3 corners. RectHelper's static methods return new Rect values and leave their
 * input untouched, while Box.Inflate changes the box in place. Box keeps its extent only in the
 * public Min and Max fields. Its size, center, containment, intersection and corner results are
 * computed from those fields on each call, and they make sense only while Min is at or below Max
 * on every axis. Box.ToRect links the two parts by projecting a box onto the x-z plane.
 */
using System;
using System.Windows;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 矩形辅助工具
    /// </summary>
    public class RectHelper
    {
        /// <summary>
        /// 计算中间点
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Point CalcCenter(Rect rect)
        {
            // Averages opposite edges: Left 2, Right 6, Top 1, Bottom 5 gives (4, 3).
            return new Point((rect.Left + rect.Right) * 0.5, (rect.Top + rect.Bottom) * 0.5);
        }

        /// <summary>
        /// 克隆矩形
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Rect Clone(Rect rect)
        {
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// 膨胀
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="xInc"></param>
        /// <param name="yInc"></param>
        public static Rect Inflate(Rect rect, double xInc, double yInc)
        {
            // Grows each side by the increment, so width gains 2*xInc: Rect(0,0,10,4) with (1,2)
            // becomes Rect(-1,-2,12,8). A negative increment shrinks the rect, and if width or
            // height drops below zero the WPF Rect constructor throws ArgumentException.
            return new Rect(rect.X - xInc, rect.Y - yInc, rect.Width + 2 * xInc, rect.Height + 2 * yInc);
        }

        /// <summary>
        /// Accepts a negative width or height, which the Rect constructor would reject, by moving
        /// the origin to the opposite edge: x 10 with width -4 gives x 6 with width 4.
        /// </summary>
        public static Rect CreateNormalized(double x, double y, double width, double height)
        {
            if (width < 0)
            {
                x += width;
                width = -width;
            }

            if (height < 0)
            {
                y += height;
                height = -height;
            }
            return new Rect(x, y, width, height);
        }
    }

    /// <summary>
    /// 描述由长方体包容盒(AABB)描述的三维的空间几何边界
    /// </summary>
    public class Box
    {
        /// <summary>
        /// Lower corner; the queries below assume it is at or below Max on each axis.
        /// </summary>
        public Point3 Min;
        public Point3 Max;

        /// <summary>
        /// Leaves Min and Max at their default values until they are assigned.
        /// </summary>
        public Box()
        {

        }

        public Box(Point3 minPt,Point3 maxPt)
        {
            Min = minPt;
            Max = maxPt;
        }

        /// <summary>
        /// Builds a new Box around the current Min and Max. Whether later edits to one box reach
        /// the other depends on whether Point3 is a value type.
        /// </summary>
        public Box Clone()
        {
            return new Kernel.Box(Min,Max);
        }

        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="minX"></param>
        /// <param name="minY"></param>
        /// <param name="minZ"></param>
        /// <param name="maxX"></param>
        /// <param name="maxY"></param>
        /// <param name="maxZ"></param>
        /// <returns></returns>
        public static Box CreateFromDouble(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            return new Kernel.Box(new Point3(minX,minY,minZ), new Point3(maxX, maxY, maxZ));
        }
        /// <summary>
        /// union another BBOX
        /// </summary>
        /// <param name="box1"></param>
        /// <param name="box2"></param>
        /// <returns></returns>
        public static Box Union(Box box1, Box box2)
        {
            // Takes the per-axis minimum of the lower corners and maximum of the upper corners:
            // (0,0,0)-(1,1,1) with (2,-1,0)-(3,0,5) gives (0,-1,0)-(3,1,5).
            return Box.CreateFromDouble(Math.Min(box1.Min.X, box2.Min.X),
                Math.Min(box1.Min.Y, box2.Min.Y),
                Math.Min(box1.Min.Z, box2.Min.Z),
                Math.Max(box1.Max.X, box2.Max.X),
                Math.Max(box1.Max.Y, box2.Max.Y),
                Math.Max(box1.Max.Z, box2.Max.Z));
        }

        /// <summary>
        /// calculate bounding box for points array
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Box CalcRange(Point3[] points)
        {
            return MathTool.CalcRange3(points);
        }

        /// <summary>
        /// 尺寸
        /// </summary>
        public Size3 Size { get { return new Size3(Max.X - Min.X, Max.Y - Min.Y, Max.Z - Min.Z); } }

        /// <summary>
        /// 最大尺寸
        /// </summary>
        public double MaxSize { get { return Math.Max(Max.X - Min.X, Math.Max(Max.Y - Min.Y, Max.Z - Min.Z)); } }

        /// <summary>
        /// 中心点
        /// </summary>
        public Point3 Center { get { return new Point3((Min.X + Max.X) * 0.5, (Min.Y + Max.Y) * 0.5, (Min.Z + Max.Z) * 0.5); } }

        /// <summary>
        /// 半径
        /// </summary>
        public double Radius { get { return Point3.Distance(Min, Max) * 0.5; } }

        /// <summary>
        /// 转换为立方体的点集
        /// </summary>
        /// <returns></returns>
        public Point3[] ToBoundingPoints()
        {
            var points = new System.Collections.Generic.List<Point3>();
            double xMin = this.Min.X;
            double yMin = this.Min.Y;
            double zMin = this.Min.Z;
            double xMax = this.Max.X;
            double yMax = this.Max.Y;
            double zMax = this.Max.Z;

            // Corners 0 to 3 lie on the y = yMin face in the order (xMin,zMin), (xMin,zMax),
            // (xMax,zMax), (xMax,zMin). Corners 4 to 7 repeat that order at yMax, so corner i+4
            // sits directly above corner i.
            points.Add(new Point3(xMin, yMin, zMin));
            points.Add(new Point3(xMin, yMin, zMax)); //1
            points.Add(new Point3(xMax, yMin, zMax));
            points.Add(new Point3(xMax, yMin, zMin)); //3
            points.Add(new Point3(xMin, yMax, zMin));
            points.Add(new Point3(xMin, yMax, zMax)); //5
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMax, yMax, zMin)); //7
            return points.ToArray();
        }

        /// <summary>
        /// 转换为立方体的三角形顶点列表
        /// </summary>
        /// <returns></returns>
        public Point3[] ToBoundingTrianglePoints()
        {
            // Produces 36 unindexed vertices: six faces of two triangles each, three points per
            // triangle. Faces come in the order y-min, y-max, x-min, x-max, z-min, z-max.
            var points = new System.Collections.Generic.List<Point3>();
            double xMin = this.Min.X;
            double yMin = this.Min.Y;
            double zMin = this.Min.Z;
            double xMax = this.Max.X;
            double yMax = this.Max.Y;
            double zMax = this.Max.Z;

            // y = yMin
            points.Add(new Point3(xMin, yMin, zMin));
            // Each face is split along the diagonal between the first and third corners of its
            // loop A-B-C-D, giving triangles A-B-C and A-C-D.
            points.Add(new Point3(xMin, yMin, zMax));
            points.Add(new Point3(xMax, yMin, zMax));
            points.Add(new Point3(xMin, yMin, zMin));
            points.Add(new Point3(xMax, yMin, zMax));
            points.Add(new Point3(xMax, yMin, zMin));

            // y = yMax
            points.Add(new Point3(xMin, yMax, zMin));
            points.Add(new Point3(xMin, yMax, zMax));
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMin, yMax, zMin));
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMax, yMax, zMin));

            // x = xMin
            points.Add(new Point3(xMin, yMin, zMin));
            points.Add(new Point3(xMin, yMin, zMax));
            points.Add(new Point3(xMin, yMax, zMax));
            points.Add(new Point3(xMin, yMin, zMin));
            points.Add(new Point3(xMin, yMax, zMax));
            points.Add(new Point3(xMin, yMax, zMin));

            // x = xMax
            points.Add(new Point3(xMax, yMin, zMin));
            points.Add(new Point3(xMax, yMin, zMax));
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMax, yMin, zMin));
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMax, yMax, zMin));

            // z = zMin
            points.Add(new Point3(xMin, yMin, zMin));
            points.Add(new Point3(xMin, yMax, zMin));
            points.Add(new Point3(xMax, yMax, zMin));
            points.Add(new Point3(xMin, yMin, zMin));
            points.Add(new Point3(xMax, yMax, zMin));
            points.Add(new Point3(xMax, yMin, zMin));

            // z = zMax
            points.Add(new Point3(xMin, yMin, zMax));
            points.Add(new Point3(xMin, yMax, zMax));
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMin, yMin, zMax));
            points.Add(new Point3(xMax, yMax, zMax));
            points.Add(new Point3(xMax, yMin, zMax));

            return points.ToArray();
        }

        /// <summary>
        /// convert current box to rectangle in the x-z plane
        /// </summary>
        /// <returns></returns>
        public Rect ToRect()
        {
            // Drops Y and maps X to Rect.X and Z to Rect.Y: (1,5,2)-(4,9,6) gives Rect(1,2,3,4).
            // If Max is below Min on X or Z, the size is negative and the Rect constructor throws.
            return new Rect(Min.X, Min.Z, Max.X - Min.X, Max.Z - Min.Z);
        }

        /// <summary>
        /// 膨胀
        /// </summary>
        /// <param name="inc"></param>
        public void Inflate(double inc)
        {
            Inflate(inc, inc, inc);
        }

        /// <summary>
        /// 膨胀
        /// </summary>
        /// <param name="xInc"></param>
        /// <param name="yInc"></param>
        /// <param name="zInc"></param>
        public void Inflate(double xInc, double yInc, double zInc)
        {
            // Changes this box in place, unlike RectHelper.Inflate, which returns a new Rect. A
            // negative increment shrinks the box and can leave Min above Max.
            Min.X -= xInc;
            Min.Y -= yInc;
            Min.Z -= zInc;

            Max.X += xInc;
            Max.Y += yInc;
            Max.Z += zInc;
        }

        /// <summary>
        /// 指定点求是否在中
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool Contains(float x, float y, float z)
        {
            // Bounds are inclusive, so points on a face count as inside; the float arguments are
            // widened to double for the comparisons.
            if (x >= this.Min.X && x <= this.Max.X && y >= this.Min.Y && y <= this.Max.Y
                && z >= this.Min.Z && z <= this.Max.Z)
            {
                return true;
            }
            return false;
        }

        public bool Contains(double x, double y, double z)
        {
            if (x >= this.Min.X && x <= this.Max.X && y >= this.Min.Y && y <= this.Max.Y
               && z >= this.Min.Z && z <= this.Max.Z)
            {
                return true;
            }
            return false;
        }

        public bool Contains(Point3 point)
        {
            if (point.X >= this.Min.X && point.X <= this.Max.X && point.Y >= this.Min.Y && point.Y <= this.Max.Y
               && point.Z >= this.Min.Z && point.Z <= this.Max.Z)
            {
                return true;
            }
            return false;
        }

        public bool Contains(Box box)
        {
            // Testing only the two corners is enough for an axis-aligned box: when both lie
            // inside, every point between them does too.
            return Contains(box.Min) && Contains(box.Max);
        }

        /// <summary>
        /// 检测是否相交
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool Intersects(Box box)
        {
            // Checks interval overlap on each axis with inclusive ends, so boxes that only touch
            // count as intersecting: (0,0,0)-(1,1,1) and (1,0,0)-(2,1,1) share the face x = 1 and
            // return true.
            bool isIntersect = (this.Max.X >= box.Min.X && this.Min.X <= box.Max.X)
                && (this.Max.Y >= box.Min.Y && this.Min.Y <= box.Max.Y)
                && (this.Max.Z >= box.Min.Z && this.Min.Z <= box.Max.Z);

            return isIntersect;
        }

        public bool Equals(Box obj)
        {
            // Compares both corners with Point3.Equals, and obj must not be null. This is an
            // overload, not an override of Equals(object), so it is chosen only when the argument
            // is statically typed as Box.
            return Min.Equals(obj.Min) && Max.Equals(obj.Max);
        }

        public override int GetHashCode()
        {
            // Equal boxes hash alike as long as Point3's hash agrees with its Equals; because the
            // corner hashes are added, swapping Min and Max does not change the result.
            return this.Min.GetHashCode() + Max.GetHashCode();
        }
    }
}
