/*
 * Static helpers serialize mesh data through a BinaryWriter. A color becomes four floats, and a
 * string becomes a UTF-8 byte count followed by its bytes. Vector, triangle and int arrays become
 * an int prefix followed by their components. The integer constants are section codes named for
 * positions, duplicate-compressed positions, triangles, UVs and normals.
 */
using System.Text;
using System.IO;

using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;

namespace  Ralrarix.ToolLib.Meshes
{
    public class MeshBinaryWriterHelper
    {
        public const int PositionType = 100;
        public const int DupCompressPositionType = 101;
        public const int TriangleType = 110;
        public const int UvType = 120;
        public const int NormalType = 140;

        #region Utils

        public static void WriteColor(BinaryWriter writer, ColorF color)
        {
            var colorPos = color.ToFloats();
            writer.Write(colorPos[0]);
            writer.Write(colorPos[1]);
            writer.Write(colorPos[2]);
            writer.Write(colorPos[3]);
        }

        /// <summary>
        /// Null and empty strings both produce a single 0 count with no bytes, so a reader cannot
        /// tell them apart; "ab" writes the int 2 and then two bytes.
        /// </summary>
        public static void WriteStringBlock(BinaryWriter writer, string str)
        {
            int strByteCount = 0;
            byte[] strByteArr = null;
            if (str != null)
            {
                strByteArr = Encoding.UTF8.GetBytes(str);
            }
            if (strByteArr != null)
            {
                strByteCount = strByteArr.Length;
            }
            else
            {
                strByteCount = 0;
            }
            writer.Write(strByteCount);
            if (strByteArr != null)
            {
                writer.Write(strByteArr);
            }
        }

        /// <summary>
        /// A null array is written as count 0; a null entry inside the array is written as a
        /// zero-length block.
        /// </summary>
        public static void WriteStringBlockArray(BinaryWriter writer, string[] arr)
        {
            if (arr == null)
            {
                writer.Write(0);
                return;
            }
            writer.Write(arr.Length);
            for (int i = 0; i < arr.Length; i++)
            {
                WriteStringBlock(writer, arr[i]);
            }
        }

        protected static void WriteVector3Array(BinaryWriter writer, Vector3[] verts)
        {
            // The prefix is the byte length, not the element count: 10 vectors give 10*3*4 = 120.
            int rlen = verts.Length * 3 * sizeof(float);
            writer.Write(rlen);
            for (int i = 0; i < verts.Length; i++)
            {
                Vector3 p = verts[i];
                writer.Write(p.X);
                writer.Write(p.Y);
                writer.Write(p.Z);
            }
        }

        protected static void WriteVector2Array(BinaryWriter writer, Vector2[] verts)
        {
            int rlen = verts.Length * 2 * sizeof(float);
            writer.Write(rlen);
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 p = verts[i];
                writer.Write(p.X);
                writer.Write(p.Y);
            }
        }

        protected static void WriteTriangle3Array(BinaryWriter writer, Triangle3[] tris)
        {
            // Twelve bytes per triangle, so 5 triangles give a prefix of 60.
            int rlen = tris.Length * 3 * sizeof(int);
            writer.Write(rlen);
            for (int i = 0; i < tris.Length; i++)
            {
                Triangle3 p = tris[i];
                writer.Write(p.V0);
                writer.Write(p.V1);
                writer.Write(p.V2);
            }
        }

        protected static void WriteIntArray(BinaryWriter writer, int[] vals)
        {
            // Unlike the other array writers, the prefix here is the element count, not a byte
            // length.
            int rlen = vals.Length;
            writer.Write(rlen);
            for (int i = 0; i < rlen; i++)
            {
                writer.Write(vals[i]);
            }
        }

        #endregion
    }
}
