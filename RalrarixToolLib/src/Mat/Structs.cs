/*
 * Plain value types for mesh work. Triangle3 holds three vertex indices and has helpers that
 * flatten triangles into index buffers. Vertex3 is an eight-float vertex of position, normal and
 * texture coordinate, and IntersectionInfo records an intersection on a face.
 */
using System;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// Triangle in a 3D lefthand world.
    /// </summary>
    public struct Triangle3
    {
        public int V0;
        public int V1;
        public int V2;

        public Triangle3(int v0, int v1, int v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }

        /// <summary>
        /// Triangles are written in order, three ints each; triangles (0,1,2) and (2,1,3) give
        /// [0,1,2,2,1,3].
        /// </summary>
        public static int[] ToIndexArray(Triangle3[] triangles)
        {
            int cnt = triangles.Length;
            int[] indics = new int[cnt * 3];
            int idx = 0;
            for (int i = 0; i < cnt; i++)
            {
                var tri = triangles[i];
                indics[idx] = tri.V0;
                indics[idx + 1] = tri.V1;
                indics[idx + 2] = tri.V2;
                idx += 3;
            }
            return indics;
        }

        /// <summary>
        /// In the default unchecked context, values outside 0..65535 keep only their low 16 bits.
        /// For example, 70000 becomes 4464 and -1 becomes 65535.
        /// </summary>
        public static UInt16[] IndexToShort(Int32[] ins)
        {
            UInt16[] indics = new UInt16[ins.Length];
            for (int i = 0; i < ins.Length; i++)
                indics[i] = (UInt16)ins[i];
            return indics;
        }
    }

    /// <summary>
    /// The field order matches the eight-float layout written by TypeArrayHelper.Vertex3ToFloat and
    /// read by Vertex3Array.
    /// </summary>
    public struct Vertex3
    {
        public float X;
        public float Y;
        public float Z;
        public float Nx;
        public float Ny;
        public float Nz;
        public float U;
        public float V;

        public Vertex3(float x, float y, float z, float nx, float ny, float nz, float u, float v)
        {
            X = x;
            Y = y;
            Z = z;

            Nx = nx;
            Ny = ny;
            Nz = nz;

            U = u;
            V = v;
        }
    }

    public class IntersectionInfo
    {
        /// <summary>
        /// Unlike the other fields, FaceId is writable, so it can be filled in after the
        /// intersection is constructed.
        /// </summary>
        public Int32 FaceId;
        public readonly float U;
        public readonly float V;
        public readonly float Distance;
        public readonly Vector3 Point;

        public IntersectionInfo(float u, float v, float distance, Vector3 point)
        {
            U = u;
            V = v;
            Distance = distance;
            this.Point = point;
        }
    }
}
