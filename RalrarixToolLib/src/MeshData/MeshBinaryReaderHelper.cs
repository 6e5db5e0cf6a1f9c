/*
 * Static helpers that pull length-prefixed blocks out of a MemoryBinaryReader for the mesh
 * loaders: colours as four floats, string blocks, plain int and float arrays, and packed Vector3,
 * Vector2 and triangle arrays. For the packed arrays the prefix is a byte length rather than a
 * count. Every count is checked against the bytes left in the stream before anything is allocated,
 * so a corrupt prefix raises EndOfStreamException instead of causing a huge allocation.
 */
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.ToolLib.MeshData
{
    internal class MeshBinaryReaderHelper
    {
        /// <summary>
        /// Reads four consecutive floats in R, G, B, A order, 16 bytes in all.
        /// </summary>
        public static ColorF ReadColor(MemoryBinaryReader reader)
        {
            float r=reader.ReadSingle();
            float g=reader.ReadSingle();
            float b=reader.ReadSingle();
            float a=reader.ReadSingle();
            return new ColorF(r,g,b,a);
        }


        /// <summary>
        /// Throws unless 0 &lt;= n and n elements of elementSize bytes fit in what remains;
        /// dividing the remaining length avoids overflowing n * elementSize. Example: 10 bytes left
        /// with elementSize 4 allows n up to 2.
        /// </summary>
        private static void CheckCount(MemoryBinaryReader reader, int n, int elementSize)
        {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (n < 0 || n > remaining / elementSize)
                throw new System.IO.EndOfStreamException();
        }

        public static string ReadStringBlock(MemoryBinaryReader reader)
        {
            int length = reader.ReadInt32();
            CheckCount(reader, length, 1);
            return EncodingHelper.DecodingGb2String(reader.ReadBytes(length));
        }

        public static string[] ReadStringBlockArray(MemoryBinaryReader reader)
        {
            int n = reader.ReadInt32();
            // A zero count yields null, not an empty array, so callers must allow for null; the
            // int and float array readers below do the same.
            if (n == 0)
                return null;

            // Each string block carries at least its own 4-byte length prefix, so 4 bytes per
            // entry is a lower bound for the check.
            CheckCount(reader, n, 4);
            string[] texts = new string[n];
            for (int i = 0; i < n; i++)
            {
                texts[i] = ReadStringBlock(reader);
            }
            return texts;
        }



        public static int[] ReadInt32Array(MemoryBinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n == 0)
                return null;

            CheckCount(reader, n, 4);
            int[] arr = new int[n];
            for (int i = 0; i < n; i++)
            {
                arr[i] = reader.ReadInt32();
            }
            return arr;
        }

        public static float[] ReadFloatArray(MemoryBinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n == 0)
                return null;

            CheckCount(reader, n, 4);
            float[] arr = new float[n];
            for (int i = 0; i < n; i++)
            {
                arr[i] = reader.ReadSingle();
            }
            return arr;
        }

        public static Vector3Array ReadVector3Array(MemoryBinaryReader reader)
        {
            return new Vector3Array(ReadVector3FloatArray(reader));
        }

        public static float[] ReadVector3FloatArray(MemoryBinaryReader reader)
        {
            //得到顶点个数
            int n = reader.ReadInt32() / 12;
            // The prefix is a byte length, not a count: 36 gives 3 vertices and 9 floats. Integer
            // division drops any remainder bytes from the count.
            CheckCount(reader, n, 12);
            //读取坐标
            return reader.ReadFloats(n * 3);
        }

        public static Vector2Array ReadVector2Array(MemoryBinaryReader reader)
        {
            return new Vector2Array(ReadVector2FloatArray(reader));
        }

        public static float[] ReadVector2FloatArray(MemoryBinaryReader reader)
        {
            //得到顶点个数
            int n = reader.ReadInt32() / 8;
            CheckCount(reader, n, 8);
            //读取坐标
            return reader.ReadFloats(n * 2);
        }

        public static Triangle3Array ReadTriangle3Array(MemoryBinaryReader reader)
        {
            return new Triangle3Array(ReadTriangle3IntArray(reader));
        }

        public static int[] ReadTriangle3IntArray(MemoryBinaryReader reader)
        {
            // 12 bytes per triangle, as three int32 vertex indices; the flat result holds V0, V1,
            // V2 for each triangle in turn.
            int n = reader.ReadInt32() / 12;
            CheckCount(reader, n, 12);
            return reader.ReadInt32s(n * 3);
        }



    }
}
