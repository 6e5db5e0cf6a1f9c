using System;
using System.Collections.Generic;
using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 单精度网格数据的计算工具：范围、法线、面积，以及与 Kernel 双精度类型的转换
    /// </summary>
    public static class MathFHelper
    {
        #region 范围

        /// <summary>
        /// Null or empty input gives a default Box instead of one built from the
        /// MaxValue/MinValue seeds.
        /// </summary>
        public static Box CalcBounds(Vector3[] points)
        {
            if (points == null || points.Length == 0)
            {
                return new Box();
            }
            BoundingBox bb = CalcBoundingBox(points);
            return ToBox(bb);
        }

        /// <summary>
        /// 多个包围盒的合并范围；null or empty input gives a default Box.
        /// </summary>
        public static Box CalcBounds(BoundingBox[] boxes)
        {
            if (boxes == null || boxes.Length == 0)
            {
                return new Box();
            }
            BoundingBox merged = boxes[0];
            for (int i = 1; i < boxes.Length; i++)
            {
                merged = BoundingBox.CreateMerged(merged, boxes[i]);
            }
            return ToBox(merged);
        }

        /// <summary>
        /// Null or empty input gives a default BoundingBox (all zero).
        /// </summary>
        public static BoundingBox CalcBoundingBox(Vector3[] points)
        {
            if (points == null || points.Length == 0)
            {
                return new BoundingBox();
            }
            Vector3 min = points[0];
            Vector3 max = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                Vector3 p = points[i];
                if (p.X < min.X) min.X = p.X;
                if (p.Y < min.Y) min.Y = p.Y;
                if (p.Z < min.Z) min.Z = p.Z;
                if (p.X > max.X) max.X = p.X;
                if (p.Y > max.Y) max.Y = p.Y;
                if (p.Z > max.Z) max.Z = p.Z;
            }
            return new BoundingBox(min, max);
        }

        /// <summary>
        /// 索引指定的顶点的范围: the vertices vertexes[indexes[start]] .. vertexes[indexes[start + count - 1]];
        /// start and count are positions in the index array, not triangle numbers.
        /// A count of 0 gives a default BoundingBox.
        /// </summary>
        public static BoundingBox CalcBoundingBoxIndexed(Vector3[] vertexes, int[] indexes, int start, int count)
        {
            if (count <= 0)
            {
                return new BoundingBox();
            }
            Vector3 min = vertexes[indexes[start]];
            Vector3 max = min;
            for (int i = start + 1, end = start + count; i < end; i++)
            {
                Vector3 p = vertexes[indexes[i]];
                if (p.X < min.X) min.X = p.X;
                if (p.Y < min.Y) min.Y = p.Y;
                if (p.Z < min.Z) min.Z = p.Z;
                if (p.X > max.X) max.X = p.X;
                if (p.Y > max.Y) max.Y = p.Y;
                if (p.Z > max.Z) max.Z = p.Z;
            }
            return new BoundingBox(min, max);
        }

        public static Box ToBox(BoundingBox bounds)
        {
            return Box.CreateFromDouble(bounds.Min.X, bounds.Min.Y, bounds.Min.Z,
                bounds.Max.X, bounds.Max.Y, bounds.Max.Z);
        }

        #endregion

        #region 法线

        /// <summary>
        /// 顶点法线: each triangle's face normal, weighted by its area, is added to its three
        /// vertices and the sums are normalised. Front faces are clockwise (as in the primitives:
        /// the ground's triangles give +Y). Vertices used by no triangle get (0,0,0).
        /// </summary>
        public static Vector3[] CalcNormals(Vector3[] positions, int[] indexes)
        {
            Vector3[] normals = new Vector3[positions.Length];
            for (int i = 0; i + 2 < indexes.Length; i += 3)
            {
                int i0 = indexes[i];
                int i1 = indexes[i + 1];
                int i2 = indexes[i + 2];
                Vector3 v0 = positions[i0];
                // The cross product's length is twice the triangle area, which gives the weight.
                Vector3 faceNormal = Vector3.Cross(positions[i2] - v0, positions[i1] - v0);
                normals[i0] += faceNormal;
                normals[i1] += faceNormal;
                normals[i2] += faceNormal;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i].Normalize();
            }
            return normals;
        }

        /// <summary>
        /// Same as CalcNormals on flat arrays: positions as x,y,z per vertex, result likewise.
        /// </summary>
        public static float[] CalcNormalsFloat(float[] positions, int[] indexes)
        {
            int vertexCount = positions.Length / 3;
            Vector3[] points = new Vector3[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                int k = i * 3;
                points[i] = new Vector3(positions[k], positions[k + 1], positions[k + 2]);
            }
            return TypeArrayHelper.Vector3ToFloat(CalcNormals(points, indexes));
        }

        #endregion

        #region 面积

        /// <summary>
        /// 2d投影(X-Z平面)下多边形的面积，顶点按顺序首尾相连；always positive whatever the winding.
        /// </summary>
        public static double Area(Vector3[] points)
        {
            double sum = 0;
            int n = points.Length;
            for (int i = 0; i < n; i++)
            {
                Vector3 p0 = points[i];
                Vector3 p1 = points[(i + 1) % n];
                sum += (double)p0.X * p1.Z - (double)p1.X * p0.Z;
            }
            return Math.Abs(sum) * 0.5;
        }

        #endregion

        #region 类型转换

        public static Vector3 ToVector3(this Point3 point)
        {
            return new Vector3((float)point.X, (float)point.Y, (float)point.Z);
        }

        public static List<Point3> ToPoints(this Vector3[] points)
        {
            List<Point3> result = new List<Point3>(points.Length);
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 p = points[i];
                result.Add(new Point3(p.X, p.Y, p.Z));
            }
            return result;
        }

        #endregion
    }
}
