/*
 * Mesh buffers kept as parallel lists of positions, normals, two texture coordinate sets and
 * colors, plus an index list. Transform changes the geometry in place, Merge appends another mesh
 * with its indices rebased, and CreateLines builds a polyline mesh from points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// Represented Mesh Data from an OBJ file
    /// </summary>
    public class VertexData
    {
        public List<Vector3> Positions = new List<Vector3>();
        public List<Vector3> Normals = new List<Vector3>();
        public List<Vector2> Uvs = new List<Vector2>();
        public List<Vector2> Uvs2 = new List<Vector2>();
        public List<Color> Colors = new List<Color>();
        public List<Int32> Indices = new List<Int32>();

        /// <summary>
        /// Normals get the upper 3x3 of the matrix, without translation, and are renormalised.
        /// </summary>
        public void Transform(Matrix matrix)
        {
            // Positions and normals are looped over separately, so each list is processed fully
            // even when their lengths differ.
            int cnt = Normals.Count;
            for (int i = 0; i < Positions.Count; i++)
            {
                Positions[i] = Vector3.Transform(Positions[i], matrix);
            }

            for (int i = 0; i < cnt; i++)
            {
                Normals[i] = Vector3.Normalize(Vector3.TransformNormal(Normals[i], matrix));
            }
        }
        /// <summary>
        /// 合并Mesh数据，other中的Mesh数据会合入
        /// </summary>
        /// <param name="other"></param>
        public void Merge(VertexData other)
        {
            // idStart is taken before the AddRange calls because incoming indices must be shifted
            // by this mesh's old vertex count. With 4 existing positions, an incoming index 0
            // becomes 4.
            int idStart = this.Positions.Count;
            for (int i = 0; i < other.Indices.Count; i++)
            {
                Indices.Add(other.Indices[i] + idStart);
            }
            Positions.AddRange(other.Positions);
            // Attribute lists are appended as they are. They stay aligned with positions only when
            // both meshes have one entry per position for that attribute.
            Normals.AddRange(other.Normals);
            Uvs.AddRange(other.Uvs);
            Uvs2.AddRange(other.Uvs2);
            Colors.AddRange(other.Colors);
        }

        /// <summary>
        /// 创建多段线顶点数据
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static VertexData CreateLines(Vector3[] points)
        {
            VertexData vd = new VertexData();
            vd.Positions = new List<Vector3>(points);
            vd.Indices = new List<int>();
            // Indices run from 0 to n-1 in order, so three points give 0, 1, 2. Normals, texture
            // coordinates and colors stay empty.
            for (int i = 0; i < vd.Positions.Count; i++)
                vd.Indices.Add(i);
            return vd;
        }
    }
}
