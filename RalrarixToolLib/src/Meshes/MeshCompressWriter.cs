/*
 * Writes mesh arrays in the compact layout that MeshCompressReader reads back. Ints and bytes are
 * delta-coded after a count and the first value. Floats are quantized against the array's minimum
 * in one of three ways: into ints over a caller-given range, into bytes over 255 steps, or into
 * ints at a fixed precision; the minimum and step are written ahead of the quantized values.
 * Vector arrays are split into one quantized array per component after a shared count. A null
 * array writes only a zero count, which the reader returns as null.
 */
using System;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using System.IO;

namespace Ralrarix.ToolLib.Meshes
{
    public class MeshCompressWriter
    {
        /// <summary>
        /// Writes count 0 for null and reports whether it did so, so the caller can stop. An empty
        /// array also ends up with a written count of 0, which the reader treats the same way.
        /// </summary>
        private static bool WriteNullArray(BinaryWriter writer, object arr)
        {
            if (arr == null)
            {
                writer.Write(0);
                return true;
            }
            return false;
        }

        public static void WriteIntArray(BinaryWriter writer, int[] vals)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                writer.Write(vals[0]);
                for (int i = 1; i < n; i++)
                {
                    // Writes the differences between neighbours: 10, 12, 15 become 3, 10, 2, 3
                    // (count, first value, deltas). Slowly changing values give small deltas.
                    writer.Write(vals[i] - vals[i - 1]);
                }
            }
        }

        public static void WriteFloatToIntArray(BinaryWriter writer, float[] vals,int valueRange)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            // The count is written twice, here and again inside WriteIntArray below;
            // ReadFloatFromIntArray expects exactly that layout.
            writer.Write(n);
            if (n > 0)
            {
                float minVal;
                float step;
                int[] intVals = FloatToIntArray(vals,valueRange,out minVal,out step);
                writer.Write(minVal);
                writer.Write(step);
                WriteIntArray(writer, intVals);
            }
        }

        public static void WriteByteArray(BinaryWriter writer, byte[] vals)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                writer.Write(vals[0]);
                for (int i = 1; i < n; i++)
                {
                    // In the default unchecked context this wraps modulo 256: 250 then 3 gives 9,
                    // which the reader adds back to 250 to get 3.
                    writer.Write((byte)(vals[i] - vals[i - 1]));
                }
            }
        }

        public static void WriteFloatToByteArray(BinaryWriter writer, float[] vals)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float minVal;
                float step;
                byte[] byteVals = FloatToByteArray(vals, out minVal, out step);
                writer.Write(minVal);
                writer.Write(step);
                WriteByteArray(writer, byteVals);
            }
        }

        public static void WriteVector2ToByteArray(BinaryWriter writer, Vector2[] vals)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float[] xValues = new float[n];
                float[] yValues = new float[n];

                for (int i = 0; i < vals.Length; i++)
                {
                    Vector2 v = vals[i];
                    xValues[i] = v.X;
                    yValues[i] = v.Y;
                }
                // The components are written one after another, all X values then all Y values,
                // each with its own minimum and step.
                WriteFloatToByteArray(writer, xValues);
                WriteFloatToByteArray(writer, yValues);
            }
        }

        public static void WriteVector3ToByteArray(BinaryWriter writer, Vector3[] vals)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float[] xValues = new float[n];
                float[] yValues = new float[n];
                float[] zValues = new float[n];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector3 v = vals[i];
                    xValues[i] = v.X;
                    yValues[i] = v.Y;
                    zValues[i] = v.Z;
                }

                WriteFloatToByteArray(writer, xValues);
                WriteFloatToByteArray(writer, yValues);
                WriteFloatToByteArray(writer, zValues);
            }
        }

        public static void WriteTriangle3Array(BinaryWriter writer, Triangle3[] tris)
        {
            if (WriteNullArray(writer, tris))
                return;

            // The triangles are flattened to V0, V1, V2 per triangle, so the written count is
            // three times the triangle count and the deltas run across neighbouring indices.
            int[] arr = Triangle3ToIntArray(tris);
            WriteIntArray(writer, arr);
        }

        public static void WriteVector3ToIntArray(BinaryWriter writer, Vector3[] vals,int range)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float[] xValues = new float[n];
                float[] yValues = new float[n];
                float[] zValues = new float[n];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector3 v = vals[i];
                    xValues[i] = v.X;
                    yValues[i] = v.Y;
                    zValues[i] = v.Z;
                }

                WriteFloatToIntArray(writer, xValues,range);
                WriteFloatToIntArray(writer, yValues,range);
                WriteFloatToIntArray(writer, zValues,range);
            }
        }

        public static void WriteVector2ToIntArray(BinaryWriter writer, Vector2[] vals,int range)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float[] xValues = new float[n];
                float[] yValues = new float[n];

                for (int i = 0; i < vals.Length; i++)
                {
                    Vector2 v = vals[i];
                    xValues[i] = v.X;
                    yValues[i] = v.Y;
                }
                WriteFloatToIntArray(writer, xValues,range);
                WriteFloatToIntArray(writer, yValues,range);
            }
        }

        public static int[] Triangle3ToIntArray(Triangle3[] tris)
        {
            int n = tris.Length;
            int[] arr = new int[n * 3];
            int index = 0;
            for (int i = 0; i < n; i++)
            {
                Triangle3 t = tris[i];
                arr[index] = t.V0;
                arr[index + 1] = t.V1;
                arr[index + 2] = t.V2;
                index += 3;
            }
            return arr;
        }

        private static void GetFloatArrayValueRange(float[] vals, out float minVal, out float maxVal)
        {
            // Both bounds start at the opposite extreme so the first element replaces them.
            // Callers pass at least one element; with none, the outputs would keep these starting
            // values.
            minVal = float.MaxValue;
            maxVal = float.MinValue;

            for (int i = 0; i < vals.Length; i++)
            {
                var v = vals[i];
                if (v < minVal)
                    minVal = v;
                if (v > maxVal)
                    maxVal = v;
            }
        }



        private static byte[] FloatToByteArray(float[] vals, out float minVal, out float step)
        {
            float maxValue;
            GetFloatArrayValueRange(vals, out minVal, out maxValue);
            // 255 steps span the minimum to the maximum. Example: min 0 and max 51 give step 0.2,
            // and the value 10 becomes byte 50.
            step = (maxValue - minVal) / 255f;
 
            byte[] byteVals = new byte[vals.Length];
            // When all values are (nearly) equal the step is near zero, so the division is skipped
            // and every byte stays 0, decoding to the minimum.
            if (!Math2.NearZero(step))
            {
                for (int i = 0; i < vals.Length; i++)
                {
                    var v = vals[i];
                    // The cast truncates, so a decoded value lies at or below the original, by
                    // less than one step.
                    byteVals[i] = (byte)((v - minVal) / step);              
                }
            }

            return byteVals;
        }

        private static int[] FloatToIntArray(float[] vals, int range,out float minVal, out float step)
        {
            float maxValue;
            GetFloatArrayValueRange(vals, out minVal, out maxValue);
            // range sets the number of steps. Example: [1, 3] with range 4 gives step 0.5, and 3
            // becomes (3 - 1) / 0.5 = 4.
            step = (maxValue - minVal) / range;
            int[] iVals = new int[vals.Length];
            if (!Math2.NearZero(step))
            {
                for (int i = 0; i < vals.Length; i++)
                {
                    var v = vals[i];
                    iVals[i] = (int)((v - minVal) / step);
                }
            }
            return iVals;
        }


        /// <summary>
        /// Uses the same layout as WriteVector3ToIntArray, but each component is quantized at a
        /// fixed precision from a whole-number minimum rather than over its value range.
        /// </summary>
        public static void WriteVector3ToIntArrayWithPrecision(BinaryWriter writer, Vector3[] vals,int precisionScale)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float[] xValues = new float[n];
                float[] yValues = new float[n];
                float[] zValues = new float[n];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector3 v = vals[i];
                    xValues[i] = v.X;
                    yValues[i] = v.Y;
                    zValues[i] = v.Z;
                }

                WriteFloatToIntArrayWithPrecision(writer, xValues, precisionScale);
                WriteFloatToIntArrayWithPrecision(writer, yValues, precisionScale);
                WriteFloatToIntArrayWithPrecision(writer, zValues, precisionScale);
            }
        }

        /// <summary>
        /// The minimum is floored to a whole number, so every offset is non-negative. Example:
        /// [-1.25, 2.5] with scale 100 gives minimum -2 and ints 75 and 450; with step 0.01 the
        /// reader gets -2 + 75 * 0.01 = -1.25.
        /// </summary>
        private static int[] FloatToIntArrayWithPrecision(float[] vals, int precisionScale, out float minVal)
        {
            int intMinVal = GetFloatArrayMinIntValue(vals);
            minVal = intMinVal;
            int[] iVals = new int[vals.Length];
            for (int i = 0; i < vals.Length; i++)
            {
                var v = vals[i];
                iVals[i] = (int)((v - intMinVal) * precisionScale);
            }
            return iVals;
        }

        private static void WriteFloatToIntArrayWithPrecision(BinaryWriter writer, float[] vals, int precisionScale)
        {
            if (WriteNullArray(writer, vals))
                return;

            int n = vals.Length;
            writer.Write(n);
            if (n > 0)
            {
                float minVal;
                // The step is the inverse of the scale, so the reader's minimum plus int times
                // step restores the value. The layout matches WriteFloatToIntArray, so
                // ReadFloatFromIntArray can decode it.
                float step = 1.0f / precisionScale;
                int[] intVals = FloatToIntArrayWithPrecision(vals, precisionScale, out minVal);
                writer.Write(minVal);
                writer.Write(step);
                WriteIntArray(writer, intVals);
            }
        }

        private static int GetFloatArrayMinIntValue(float[] vals)
        {
            float minVal=float.MaxValue;
            for (int i = 0; i < vals.Length; i++)
            {
                var v = vals[i];
                if (v < minVal)
                    minVal = v;
            }
            // Floor rounds toward negative infinity: -1.25 gives -2 and 2.5 gives 2.
            return (int)Math.Floor(minVal);
        }


    }
}
