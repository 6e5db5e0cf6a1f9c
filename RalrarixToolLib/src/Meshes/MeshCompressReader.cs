/*
 * Decodes the compact arrays that MeshCompressWriter produces. Int and byte arrays are stored as a
 * count, the first value and successive differences, and are rebuilt by running sums. Quantized
 * float arrays carry a minimum and a step ahead of such an int or byte array, and each value
 * decodes as the minimum plus value times step. Vector arrays hold a count followed by one
 * quantized array per component, which are interleaved into a flat float array. A count of zero or
 * less reads back as null.
 */
namespace Ralrarix.ToolLib.Meshes
{
    class MeshCompressReader
    {
        /// <summary>
        /// The check is skipped for streams that cannot seek; otherwise it throws when n elements
        /// of elementSize bytes cannot fit in the bytes left.
        /// </summary>
        private static void CheckCount(System.IO.BinaryReader reader, int n, int elementSize)
        {
            var stream = reader.BaseStream;
            if (stream.CanSeek && n > (stream.Length - stream.Position) / elementSize)
                throw new System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Guards the decoded component or index arrays, which carry their own counts, against
        /// being null or shorter than the outer count n.
        /// </summary>
        private static void CheckLength(System.Array vals, int n)
        {
            if (vals == null || vals.Length < n)
                throw new System.IO.InvalidDataException();
        }

        public static int[] ReadIntArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;
            CheckCount(reader, n, 4);
            int[] arr = new int[n];
            arr[0] = reader.ReadInt32();
            for (int i = 1; i < n; i++)
            {
                // A running sum undoes the writer's deltas: count 3, first value 10 and deltas 2
                // and 3 rebuild 10, 12, 15.
                arr[i] = arr[i - 1] + reader.ReadInt32();
            }
            return arr;
        }

        public static byte[] ReadByteArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;
            CheckCount(reader, n, 1);
            byte[] arr = new byte[n];
            arr[0] = reader.ReadByte();
            for (int i = 1; i < n; i++)
            {
                // Under the default unchecked context, byte addition wraps modulo 256 and undoes
                // the writer's wrapped difference: 250 plus delta 9 gives 259, stored as 3.
                arr[i] = (byte)(arr[i - 1] + reader.ReadByte());
            }
            return arr;
        }

        public static float[] ReadFloatFromByteArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;

            // The header is n, minimum and step; the nested byte array that follows repeats the
            // count.
            float minVal = reader.ReadSingle();
            float step = reader.ReadSingle();
            CheckCount(reader, n, 1);
            float[] floatVals = new float[n];
            byte[] byteVals = ReadByteArray(reader);
            CheckLength(byteVals, n);
            for (int i = 0; i < n; i++)
            {
                // Example: minimum 2, step 0.5 and byte 4 decode to 2 + 4 * 0.5 = 4.0.
                floatVals[i] = minVal + byteVals[i] * step;
            }
            return floatVals;
        }

        public static float[] ReadFloatFromIntArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;

            float minVal = reader.ReadSingle();
            float step = reader.ReadSingle();
            CheckCount(reader, n, 4);
            float[] floatVals = new float[n];
            int[] iVals = ReadIntArray(reader);
            CheckLength(iVals, n);
            for (int i = 0; i < n; i++)
            {
                floatVals[i] = minVal + iVals[i]* step;
            }
            return floatVals;
        }

        public static float[] ReadVector3FromByteArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;

            // Three bytes per vector is a lower bound, since each component takes at least one
            // byte per value.
            CheckCount(reader, n, 3);
            var xVals = ReadFloatFromByteArray(reader);
            var yVals = ReadFloatFromByteArray(reader);
            var zVals = ReadFloatFromByteArray(reader);
            CheckLength(xVals, n);
            CheckLength(yVals, n);
            CheckLength(zVals, n);

            float[] vals = new float[n * 3];
            int n0 = 0, index = 0;
            // Interleaves the component arrays as x0, y0, z0, x1, y1, z1 and so on.
            while (n0 < n)
            {
                vals[index] = xVals[n0];
                vals[index+1] = yVals[n0];
                vals[index+2] = zVals[n0];
                n0++;
                index += 3;
            }
            return vals;
        }

        public static float[] ReadVector3FromIntArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;

            // Twelve bytes per vector is a lower bound, since each component value is at least a
            // 4-byte int.
            CheckCount(reader, n, 12);
            var xVals = ReadFloatFromIntArray(reader);
            var yVals = ReadFloatFromIntArray(reader);
            var zVals = ReadFloatFromIntArray(reader);
            CheckLength(xVals, n);
            CheckLength(yVals, n);
            CheckLength(zVals, n);

            float[] vals = new float[n * 3];
            int n0 = 0, index = 0;
            while (n0 < n)
            {
                vals[index] = xVals[n0];
                vals[index + 1] = yVals[n0];
                vals[index + 2] = zVals[n0];
                n0++;
                index += 3;
            }
            return vals;
        }

        public static float[] ReadVector2FromByteArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;

            CheckCount(reader, n, 2);
            var xVals = ReadFloatFromByteArray(reader);
            var yVals = ReadFloatFromByteArray(reader);
            CheckLength(xVals, n);
            CheckLength(yVals, n);

            // Works like the Vector3 case with two components, giving x0, y0, x1, y1.
            float[] vals = new float[n * 2];
            int n0 = 0, index = 0;
            while (n0 < n)
            {
                vals[index] = xVals[n0];
                vals[index + 1] = yVals[n0];
                n0++;
                index += 2;
            }
            return vals;
        }


        public static float[] ReadVector2FromIntArray(System.IO.BinaryReader reader)
        {
            int n = reader.ReadInt32();
            if (n <= 0)
                return null;

            CheckCount(reader, n, 8);
            var xVals = ReadFloatFromIntArray(reader);
            var yVals = ReadFloatFromIntArray(reader);
            CheckLength(xVals, n);
            CheckLength(yVals, n);

            float[] vals = new float[n * 2];
            int n0 = 0, index = 0;
            while (n0 < n)
            {
                vals[index] = xVals[n0];
                vals[index + 1] = yVals[n0];
                n0++;
                index += 2;
            }
            return vals;
        }

        
    }
}
