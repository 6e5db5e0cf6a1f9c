/*
 * Builds a 2D affine matrix from point correspondences by solving the six-unknown linear system
 * with Cramer's rule, and applies such a matrix to rectangles and point arrays. CreateMatrix is
 * the solver. CreateMatrix2 derives a third pair of points from two pairs and delegates to it.
 * TransformRect and TransformPoints only call Transform on the matrix they are given.
 */
using Ralrarix.Kernel.Mat;
using System.Windows;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 矩阵计算辅助模块
    /// </summary>
    public class MatrixHelper
    {
        /// <summary>
        /// 根据2组3元控制点, 创建仿射几何矩阵
        /// </summary>
        /// <param name="srcPt1">源1号控制点</param>
        /// <param name="srcPt2">源2号控制点</param>
        /// <param name="srcPt3">源3号控制点</param>
        /// <param name="destPt1">目标1号控制点</param>
        /// <param name="destPt2">目标2号控制点</param>
        /// <param name="destPt3">目标3号控制点</param>
        /// <returns>仿射几何矩阵</returns>
        public static Matrix2 CreateMatrix(Point srcPt1, Point srcPt2, Point srcPt3, Point destPt1, Point destPt2, Point destPt3)
        {
            #region 1.构建矩阵结构
            /*仿射公式如下:
             *   x =   a * x0 + b * y0 + c
             *   y =  -b * x0 + a * y0 + d
             * 
             * 矩阵如下:
             *	| a, b, c |  |src_x|   |dest_x|
             *  |b, a, d |* |src_y| = |dest_y| 
             *  |0, 0, 1 |  |  1  |   |   1  |
             */

            var temp = (double)(srcPt1.X) * (double)(srcPt2.Y - srcPt3.Y)
                + (double)(srcPt2.X) * (double)(srcPt3.Y - srcPt1.Y)
                + (double)(srcPt3.X) * (double)(srcPt1.Y - srcPt2.Y); // 行列式值

            // temp is the determinant of the source points with a column of ones. It is zero
            // exactly when the three source points are collinear or coincide; then no unique
            // mapping exists and the identity matrix is returned. Only an exact zero is caught, so
            // nearly collinear points give very large coefficients.
            if (0 == temp)
            {
                return Matrix2.Identity;
            }

            // 1 行依次为 m11, m21, dx
            var matr11_pt1 = (double)(destPt1.X) * (double)(srcPt2.Y - srcPt3.Y);
            var matr11_pt2 = (double)(destPt2.X) * (double)(srcPt3.Y - srcPt1.Y);
            var matr11_pt3 = (double)(destPt3.X) * (double)(srcPt1.Y - srcPt2.Y);
            // matr11 is the output X coefficient of source x: each destination X is weighted by
            // the difference of the other two source Ys, then divided by the determinant. Take
            // source (0,0),(1,0),(0,1) mapped to (2,3),(4,3),(2,5): the determinant is 1, and
            // matr11 = 2*(-1) + 4*1 + 2*0 = 2.
            var matr11 = (matr11_pt1 + matr11_pt2 + matr11_pt3) / temp;

            // matr21 is the output X coefficient of source y, weighted by source X differences;
            // the same example gives 2*(-1) + 4*0 + 2*1 = 0.
            var matr21 = ((double)(destPt1.X) * (double)(srcPt3.X - srcPt2.X)
                          + (double)(destPt2.X) * (double)(srcPt1.X - srcPt3.X)
                          + (double)(destPt3.X) * (double)(srcPt2.X - srcPt1.X));

            matr21 = matr21 / temp;

            // pt1 to pt6 expand the cofactors for the output X offset. In the example only pt1 =
            // 2*1*1 is non-zero, so matr31 = 2 and X = 2x + 0y + 2, which sends (1,0) to 4 as
            // required.
            double pt1 = (double)(destPt1.X) * (double)(srcPt2.X) * (double)(srcPt3.Y);
            double pt2 = (double)(destPt1.X) * (double)srcPt3.X * (double)(srcPt2.Y);
            double pt3 = (double)(destPt2.X) * (double)srcPt3.X * (double)(srcPt1.Y);
            double pt4 = (double)(destPt2.X) * (double)srcPt1.X * (double)(srcPt3.Y);
            double pt5 = (double)(destPt3.X) * (double)srcPt1.X * (double)(srcPt2.Y);
            double pt6 = (double)(destPt3.X) * (double)srcPt2.X * (double)(srcPt1.Y);

            var matr31 = (pt1 - pt2 + pt3 - pt4 + pt5 - pt6) / temp;

            // matr12, matr22 and matr32 repeat the same three formulas with destination Y in place
            // of destination X; the example gives 0, 2 and 3, so Y = 2y + 3.
            var matr12 = ((double)(destPt1.Y) * (double)(srcPt2.Y - srcPt3.Y)
                       + (double)(destPt2.Y) * (double)(srcPt3.Y - srcPt1.Y)
                       + (double)(destPt3.Y) * (double)(srcPt1.Y - srcPt2.Y));

            matr12 = matr12 / temp;

            var matr22 = ((double)(destPt1.Y) * (double)(srcPt3.X - srcPt2.X)
                       + (double)(destPt2.Y) * (double)(srcPt1.X - srcPt3.X)
                       + (double)(destPt3.Y) * (double)(srcPt2.X - srcPt1.X));

            matr22 = matr22 / temp;

            double pt21 = (double)(destPt1.Y) * (double)(srcPt2.X) * (double)(srcPt3.Y);
            double pt22 = (double)(destPt1.Y) * (double)(srcPt3.X) * (double)(srcPt2.Y);
            double pt23 = (double)(destPt2.Y) * (double)(srcPt3.X) * (double)(srcPt1.Y);
            double pt24 = (double)(destPt2.Y) * (double)(srcPt1.X) * (double)(srcPt3.Y);
            double pt25 = (double)(destPt3.Y) * (double)(srcPt1.X) * (double)(srcPt2.Y);
            double pt26 = (double)(destPt3.Y) * (double)(srcPt2.X) * (double)(srcPt1.Y);
            var matr32 = (pt21 - pt22 + pt23 - pt24 + pt25 - pt26) / temp;

            // Coefficients are passed in the order x-to-X, x-to-Y, X offset, y-to-X, y-to-Y, Y
            // offset.
            return Matrix2.Create(matr11, matr12, matr31, matr21, matr22, matr32);
            #endregion
        }

        /// <summary>
        /// 根据2组2元控制点, 创建仿射几何矩阵
        /// </summary>
        /// <param name="srcPt1">源1号控制点</param>
        /// <param name="srcPt2">源2号控制点</param>
        /// <param name="destPt1">目标1号控制点</param>
        /// <param name="destPt2">目标2号控制点</param>
        /// <returns>仿射几何矩阵</returns>
        public static Matrix2 CreateMatrix2(Point srcPt1, Point srcPt2, Point destPt1, Point destPt2)
        {
            // The third pair is the corner sharing X with the first point and Y with the second,
            // built the same way on both sides. The solved matrix therefore scales and offsets
            // each axis independently, with no rotation or shear. If the two source points share
            // an X or a Y, the third point lies on their line and CreateMatrix returns identity.
            var srcPt3 = new Point(srcPt1.X, srcPt2.Y);
            var destPt3 = new Point(destPt1.X, destPt2.Y);
            return CreateMatrix(srcPt1, srcPt2, srcPt3, destPt1, destPt2, destPt3);
        }

        /// <summary>
        /// 对矩形进行仿射变换
        /// </summary>
        /// <param name="matrix">仿射矩阵</param>
        /// <param name="rect">被变换矩形</param>
        /// <returns>变换后矩形</returns>
        public static Rect TransformRect(Matrix2 matrix, Rect rect)
        {
            // Only the top-left and bottom-right corners are mapped, and the result is the box
            // they span. This covers the whole transformed rectangle when the matrix only scales
            // and offsets each axis, as CreateMatrix2 produces. The two-point Rect constructor
            // spans the points whichever way round they land, for example after a negative scale.
            var pt1 = matrix.Transform(new Point(rect.Left, rect.Top));
            var pt2 = matrix.Transform(new Point(rect.Right, rect.Bottom));
            var ret = new Rect(pt1, pt2);
            return RectHelper.CreateNormalized(ret.X, ret.Y, ret.Width, ret.Height);
        }

        /// <summary>
        /// 对点数组进行仿射变换
        /// </summary>
        /// <param name="matrix">仿射矩阵</param>
        /// <param name="points">被变换点数组</param>
        /// <returns>变换后的点数组</returns>
        public static Point[] TransformPoints(Matrix2 matrix, Point[] points)
        {
            // Null input gives null and an empty array gives a new empty array; the result is
            // always a fresh array, so the input is not modified.
            if (null == points)
            {
                return null;
            }

            var ret = new Point[points.Length];
            for (var iii = 0; iii < points.Length; iii++)
            {
                ret[iii] = matrix.Transform(points[iii]);
            }

            return ret;
        }
    }
}
