/*
 * Reads whole arrays of little-endian floats or 32-bit integers from an in-memory byte array, one
 * element after another, using the standard BinaryReader methods.
 */
using System.IO;

namespace Ralrarix.Kernel.Storage
{
    public class MemoryBinaryReader : BinaryReader
    {
        public MemoryBinaryReader(byte[] data):base(new MemoryStream(data))
        {
        }

        /// <summary>
        /// Fills the array in order. A count of zero gives an empty array, and running out of data
        /// throws partway through.
        /// </summary>
        public float[] ReadFloats(int count)
        {
            float[] vals = new float[count];
            for (int i = 0; i < count; i++)
            {
                vals[i] = this.ReadSingle();
            }
            return vals;
        }

        public int[] ReadInt32s(int count)
        {
            int[] vals = new int[count];
            for (int i = 0; i < count; i++)
            {
                vals[i] = this.ReadInt32();
            }
            return vals;
        }
    }
}
