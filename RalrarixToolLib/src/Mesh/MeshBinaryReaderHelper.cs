/*
 * Decodes the basic pieces of the binary mesh format from a MemoryBinaryReader: colors,
 * length-prefixed strings, count-prefixed arrays, and vector and triangle blocks prefixed by a
 * byte length. Each method moves the shared reader forward by exactly what it consumes, so callers
 * must call them in the same order the data was written.
 */
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
  internal class MeshBinaryReaderHelper
  {
    /// <summary>
    /// Reads four Single values in R, G, B, A order and consumes 16 bytes.
    /// </summary>
    public static ColorF ReadColor(MemoryBinaryReader reader)
    {
      float r = reader.ReadSingle();
      float g = reader.ReadSingle();
      float b = reader.ReadSingle();
      float a = reader.ReadSingle();
      return new ColorF(r, g, b, a);
    }

    /// <summary>
    /// The Int32 prefix is a byte count, not a character count, and the raw bytes are decoded by
    /// EncodingHelper.DecodingGb2String.
    /// </summary>
    public static string ReadStringBlock(MemoryBinaryReader reader)
    {
      int byteCount = reader.ReadInt32();
      byte[] data = reader.ReadBytes(byteCount);
      return EncodingHelper.DecodingGb2String(data);
    }

    /// <summary>
    /// A zero count returns null rather than an empty array, so callers must check for null. Each
    /// element is a complete string block with its own byte prefix.
    /// </summary>
    public static string[] ReadStringBlockArray(MemoryBinaryReader reader)
    {
      int count = reader.ReadInt32();
      if (count == 0) return null;
      string[] value = new string[count];
      for (int i = 0; i < count; i++)
      {
        value[i] = ReadStringBlock(reader);
      }
      return value;
    }

    /// <summary>
    /// Here the Int32 prefix counts elements, unlike the vector and triangle blocks below, which
    /// give a byte length. A zero count returns null, and ReadFloatArray does the same.
    /// </summary>
    public static int[] ReadInt32Array(MemoryBinaryReader reader)
    {
      int count = reader.ReadInt32();
      if (count == 0) return null; ;
      int[] value = new int[count];
      for (int i = 0; i < count; i++)
      {
        value[i] = reader.ReadInt32();
      }
      return value;
    }

    public static float[] ReadFloatArray(MemoryBinaryReader reader)
    {
      int count = reader.ReadInt32();
      if (count == 0) return null; ;
      float[] value = new float[count];
      for (int i = 0; i < count; i++)
      {
        value[i] = reader.ReadSingle();
      }
      return value;
    }

    public static Vector3Array ReadVector3Array(MemoryBinaryReader reader)
    {
      return new Vector3Array(ReadVector3FloatArray(reader));
    }

    public static float[] ReadVector3FloatArray(MemoryBinaryReader reader)
    {
      // The prefix is a byte length and each vector is three 4-byte floats, so 36 bytes give 3
      // vectors and 9 floats. The length is expected to be a multiple of 12.
      int byteLength = reader.ReadInt32();
      int count = byteLength / 12;
      return reader.ReadFloats(count * 3);
    }

    public static Vector2Array ReadVector2Array(MemoryBinaryReader reader)
    {
      return new Vector2Array(ReadVector2FloatArray(reader));
    }

    public static float[] ReadVector2FloatArray(MemoryBinaryReader reader)
    {
      // Each vector is two floats, or 8 bytes, so a 24-byte block yields 3 vectors and 6 floats.
      int byteLength = reader.ReadInt32();
      int count = byteLength / 8;
      return reader.ReadFloats(count * 2);
    }

    public static Triangle3Array ReadTriangle3Array(MemoryBinaryReader reader)
    {
      return new Triangle3Array(ReadTriangle3IntArray(reader));
    }

    public static int[] ReadTriangle3IntArray(MemoryBinaryReader reader)
    {
      // Each triangle is three Int32 indices, or 12 bytes, so 24 bytes give 2 triangles and 6
      // ints.
      int byteLength = reader.ReadInt32();
      int count = byteLength / 12;
      return reader.ReadInt32s(count * 3);
    }
  }
}
