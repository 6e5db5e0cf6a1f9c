/*
 * Decodes the delta-coded and quantized arrays that a matching writer puts into a BinaryReader
 * stream. Each reader first takes an Int32 count and returns null when that count is zero or
 * negative, so null and empty arrays both come back as null. The integer and byte readers undo
 * delta coding with running sums. The float readers read a minimum and a step, then a delta-coded
 * index array, and rebuild each value as minimum plus index times step. The vector readers read
 * one such float array per component and interleave them into a flat x,y(,z) array, so calls must
 * follow the exact order the data was written in.
 */
using System.IO;

namespace Ralrarix.Drawing3D.Model.Data
{
    class MeshCompressReader
    {
        public static int[] ReadIntArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            if (size <= 0)
            {
                return null;
            }
            int[] vals = new int[size];
            // The first element is stored as is and every later one as the difference from its
            // predecessor, so stored values 10, 3, -5 yield 10, 13, 8.
            vals[0] = reader.ReadInt32();
            for (int i = 1; i < size; i++)
            {
                vals[i] = vals[i - 1] + reader.ReadInt32();
            }
            return vals;
        }

        public static byte[] ReadByteArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            if (size <= 0)
            {
                return null;
            }
            byte[] vals = new byte[size];
            vals[0] = reader.ReadByte();
            for (int i = 1; i < size; i++)
            {
                // The byte cast makes this addition wrap modulo 256, which undoes wrapped byte
                // deltas: 250 followed by a delta of 9 gives 259, which casts back to 3.
                vals[i] = (byte)(vals[i - 1] + reader.ReadByte());
            }
            return vals;
        }

        public static float[] ReadFloatFromByteArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            float[] vals;
            if (size <= 0)
            {
                return null;
            }
            vals = new float[size];
            float minVal = reader.ReadSingle();
            float step = reader.ReadSingle();
            // The byte array carries its own count header after minVal and step. The loop below
            // indexes it with the outer size, so it must hold at least that many entries.
            byte[] bVals = ReadByteArray(reader);
            for (int i = 0; i < size; i++)
            {
                // Example: minVal 0, step 0.1 and index 123 rebuild 12.3. An all-zero index array
                // rebuilds minVal for every element.
                vals[i] = minVal + bVals[i] * step;
            }

            return vals;
        }

        public static float[] ReadFloatFromIntArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            float[] vals;
            if (size <= 0)
            {
                return null;
            }
            vals = new float[size];
            float minVal = reader.ReadSingle();
            float step = reader.ReadSingle();
            int[] bVals = ReadIntArray(reader);
            for (int i = 0; i < size; i++)
            {
                vals[i] = minVal + bVals[i] * step;
            }

            return vals;
        }

        public static float[] ReadVector3FromByteArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            if (size <= 0)
            {
                return null;
            }
            float[] valsx = ReadFloatFromByteArray(reader);
            float[] valsy = ReadFloatFromByteArray(reader);
            float[] valsz = ReadFloatFromByteArray(reader);
            // Each component array has its own header, but the outer size sets the result length.
            // Element i lands at 3i, 3i+1 and 3i+2.
            float[] vals = new float[size * 3];
            for (int i = 0, j = 0; i < size; i++, j += 3)
            {
                vals[j] = valsx[i];
                vals[j + 1] = valsy[i];
                vals[j + 2] = valsz[i];
            }
            return vals;
        }

        public static float[] ReadVector3FromIntArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            if (size <= 0)
            {
                return null;
            }
            float[] valsx = ReadFloatFromIntArray(reader);
            float[] valsy = ReadFloatFromIntArray(reader);
            float[] valsz = ReadFloatFromIntArray(reader);
            float[] vals = new float[size * 3];
            for (int i = 0, j = 0; i < size; i++, j += 3)
            {
                vals[j] = valsx[i];
                vals[j + 1] = valsy[i];
                vals[j + 2] = valsz[i];
            }
            return vals;
        }

        public static float[] ReadVector2FromByteArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            if (size <= 0)
            {
                return null;
            }
            float[] valsx = ReadFloatFromByteArray(reader);
            float[] valsy = ReadFloatFromByteArray(reader);
            float[] vals = new float[size * 2];
            for (int i = 0, j = 0; i < size; i++, j += 2)
            {
                vals[j] = valsx[i];
                vals[j + 1] = valsy[i];
            }
            return vals;
        }

        public static float[] ReadVector2FromIntArray(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            if (size <= 0)
            {
                return null;
            }
            float[] valsx = ReadFloatFromIntArray(reader);
            float[] valsy = ReadFloatFromIntArray(reader);
            float[] vals = new float[size * 2];
            for (int i = 0, j = 0; i < size; i++, j += 2)
            {
                vals[j] = valsx[i];
                vals[j + 1] = valsy[i];
            }
            return vals;
        }
    }
}
