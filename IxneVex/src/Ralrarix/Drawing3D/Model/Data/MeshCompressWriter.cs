/*
 * Encodes mesh arrays compactly into a BinaryWriter stream. Integers and bytes are written as a
 * first value followed by differences from the previous element. Floats are quantized onto a
 * minimum plus a fixed step, and vectors and triangles are split into those kinds of arrays. Every
 * public writer begins with an Int32 count, written as 0 for a null array through WriteNullArray,
 * so the reading side cannot tell null from empty. Float arrays go through GetFloatArrayValueRange
 * and then FloatToByteArray or FloatToIntArray, and the resulting indices are delta-written by
 * WriteByteArray or WriteIntArray after minVal and step; vector writers emit one such float block
 * per component, X first.
 */
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.Drawing3D.Model.Data
{
    /// <summary>
    /// 写 mesh 压缩数据类
    /// 先压缩数据再写入到 stream 里
    /// </summary>
    class MeshCompressWriter
    {
        /// <summary>
        /// 写入 null 数组
        /// 如果 arr 不是 null，则什么也不做
        /// 如果 arr 是 null， 则写入一个 0 作为数组的长度
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="arr"></param>
        /// <returns>arr 是否是 null</returns>
        private static bool WriteNullArray(BinaryWriter writer, object arr)
        {
            // A null array needs only this 0 count, and callers return at once when this reports
            // true. A non-null empty array also ends up with a 0 count, written by the caller.
            if (arr == null)
            {
                writer.Write(0);
                return true;
            }
            return false;
        }

        private static int[] CompressOnePassIntArray(int[] vals)
        {
            int len = vals.Length;
            int[] newVals = new int[len];
            // Returns the first value followed by successive differences, the same deltas
            // WriteIntArray writes inline. It reads vals[0] unconditionally, so the array must
            // hold at least one element.
            newVals[0] = vals[0];
            for (int i = 1; i < len; i++)
            {
                newVals[i] = vals[i] - vals[i - 1];
            }
            return newVals;
        }

        /// <summary>
        /// 写入一个整型数组
        /// 简单的、单趟压缩法，压缩率比较低
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        public static void WriteIntArray(BinaryWriter writer, int[] vals)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                writer.Write(vals[0]);
                for (int i = 1; i < len; i++)
                {
                    // Under unchecked arithmetic a difference that overflows wraps, and adding it
                    // back in the same arithmetic restores the original. For 100, 105, 98 the
                    // stream holds 100, 5, -7.
                    writer.Write(vals[i] - vals[i - 1]);
                }
            }
        }

        /// <summary>
        /// 写入一个浮点型数组
        /// 简单的、单趟压缩法，压缩率最高
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        public static void WriteFloatToIntArray(BinaryWriter writer, float[] vals, int valueRange)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            // Layout for a non-empty array: count, minVal, step, then WriteIntArray's own count
            // and the delta-coded indices, so the count appears twice.
            writer.Write(len);
            if (len > 0)
            {
                float minVal, step;
                // valueRange sets how many quantization levels the floats use. It must be at least
                // 2 so that FloatToIntArray divides by a nonzero range - 1.
                int[] intVals = FloatToIntArray(vals, valueRange, out minVal, out step);
                writer.Write(minVal);
                writer.Write(step);
                WriteIntArray(writer, intVals);
            }
        }

        /// <summary>
        /// 写入一个字节型数组
        /// 简单的、单趟压缩法，压缩率比较低
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        public static void WriteByteArray(BinaryWriter writer, byte[] vals)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                writer.Write(vals[0]);
                for (int i = 1; i < len; i++)
                {
                    // The byte subtraction is done in int and cast back, so a negative difference
                    // wraps modulo 256: 250 followed by 3 stores 9.
                    writer.Write((byte)(vals[i] - vals[i - 1]));
                }
            }
        }

        /// <summary>
        /// 写入一个字节型数组
        /// 简单的、单趟压缩法，压缩率最高
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        public static void WriteFloatToByteArray(BinaryWriter writer, float[] vals)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                float minVal, step;
                // Each float becomes one of 256 levels between this array's own minimum and
                // maximum, so its precision depends only on the spread of this array.
                byte[] byteVals = FloatToByteArray(vals, out minVal, out step);
                writer.Write(minVal);
                writer.Write(step);
                WriteByteArray(writer, byteVals);
            }
        }

        /// <summary>
        /// 写入一个 vector2 压缩数组
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        public static void WriteVector2ToByteArray(BinaryWriter writer, Vector2[] vals)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                // Components are split into separate arrays so each axis gets its own minimum and
                // step, which keeps quantization error proportional to that axis's extent.
                float[] valsX = new float[len];
                float[] valsY = new float[len];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector2 item = vals[i];
                    valsX[i] = item.X;
                    valsY[i] = item.Y;
                }
                WriteFloatToByteArray(writer, valsX);
                WriteFloatToByteArray(writer, valsY);
            }
        }

        /// <summary>
        /// 写入一个 vector3 压缩数组
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        public static void WriteVector3ToByteArray(BinaryWriter writer, Vector3[] vals)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                float[] valsX = new float[len];
                float[] valsY = new float[len];
                float[] valsZ = new float[len];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector3 item = vals[i];
                    valsX[i] = item.X;
                    valsY[i] = item.Y;
                    valsZ[i] = item.Z;
                }
                // The X, Y, Z order must match the order in which the reading side pulls the
                // component arrays.
                WriteFloatToByteArray(writer, valsX);
                WriteFloatToByteArray(writer, valsY);
                WriteFloatToByteArray(writer, valsZ);
            }
        }

        /// <summary>
        /// 写入 triangle3 压缩数组
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="tris"></param>
        public static void WriteTriangle3Array(BinaryWriter writer, Triangle3[] tris)
        {
            if (WriteNullArray(writer, tris))
            {
                return;
            }
            // Triangles are flattened to three vertex indices each and written as one int array,
            // so the stored count is three times the triangle count and no separate triangle count
            // is written. An empty triangle array yields an empty int array and a 0 count.
            int[] vals = Triangle3ToIntArray(tris);
            WriteIntArray(writer, vals);
        }

        /// <summary>
        /// 写入一个 vector3 压缩数组
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        /// <param name="range">int数组的数值范围</param>
        public static void WriteVector3ToIntArray(BinaryWriter writer, Vector3[] vals, int range)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                float[] valsX = new float[len];
                float[] valsY = new float[len];
                float[] valsZ = new float[len];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector3 item = vals[i];
                    valsX[i] = item.X;
                    valsY[i] = item.Y;
                    valsZ[i] = item.Z;
                }
                // Each component array stores its own minVal and step, while the range is shared
                // by all three axes.
                WriteFloatToIntArray(writer, valsX, range);
                WriteFloatToIntArray(writer, valsY, range);
                WriteFloatToIntArray(writer, valsZ, range);
            }
        }

        /// <summary>
        /// 写入一个 vector2 压缩数组
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="vals"></param>
        /// <param name="range">int数组的数值范围</param>
        public static void WriteVector2ToIntArray(BinaryWriter writer, Vector2[] vals, int range)
        {
            if (WriteNullArray(writer, vals))
            {
                return;
            }
            int len = vals.Length;
            writer.Write(len);
            if (len > 0)
            {
                float[] valsX = new float[len];
                float[] valsY = new float[len];
                for (int i = 0; i < vals.Length; i++)
                {
                    Vector2 item = vals[i];
                    valsX[i] = item.X;
                    valsY[i] = item.Y;
                }
                // Same per-axis layout as the Vector3 form, with only the X and Y blocks following
                // the element count.
                WriteFloatToIntArray(writer, valsX, range);
                WriteFloatToIntArray(writer, valsY, range);
            }
        }

        /// <summary>
        /// 将 三角形 数组 转换为 整型数组
        /// </summary>
        /// <param name="tris"></param>
        /// <returns></returns>
        public static int[] Triangle3ToIntArray(Triangle3[] tris)
        {
            int count = tris.Length;
            int[] vals = new int[count * 3];
            int idx = 0;
            for (int i = 0; i < count; i++)
            {
                Triangle3 tri = tris[i];
                // Indices are laid out V0, V1, V2 per triangle, so triangle i occupies slots 3i to
                // 3i+2.
                vals[idx] = tri.V0;
                vals[idx + 1] = tri.V1;
                vals[idx + 2] = tri.V2;
                idx += 3;
            }
            return vals;
        }

        /// <summary>
        /// 计算 float 数组的取值范围
        /// </summary>
        /// <param name="vals"></param>
        /// <param name="minVal"></param>
        /// <param name="maxVal"></param>
        private static void GetFloatArrayValueRange(float[] vals, out float minVal, out float maxVal)
        {
            // Starting from the opposite extremes lets the first element set both bounds. An empty
            // array would leave minVal above maxVal, which callers avoid by calling this only when
            // the length is nonzero.
            minVal = float.MaxValue;
            maxVal = float.MinValue;
            for (int i = 0; i < vals.Length; i++)
            {
                float val = vals[i];
                if (val < minVal)
                {
                    minVal = val;
                }
                if (val > maxVal)
                {
                    maxVal = val;
                }
            }
        }

        private static byte[] FloatToByteArray(float[] vals, out float minVal, out float step)
        {
            float maxVal;
            GetFloatArrayValueRange(vals, out minVal, out maxVal);
            // Example: values spanning 0 to 25.5 give a step of 0.1, so 12.3 maps to level 123.
            // The cast truncates rather than rounds.
            step = (maxVal - minVal) / 255f;
            byte[] bVals = new byte[vals.Length];
            // When Math2.NearZero accepts the step at tolerance 1e-13, the levels stay all zero,
            // which decodes back to minVal for every element.
            if (!Math2.NearZero(step, 1e-13))
            {
                for (int i = 0; i < vals.Length; i++)
                {
                    float val = vals[i];
                    bVals[i] = (byte)((val - minVal) / step);
                }
            }
            return bVals;
        }

        private static int[] FloatToIntArray(float[] vals, int range, out float minVal, out float step)
        {
            float maxVal;
            GetFloatArrayValueRange(vals, out minVal, out maxVal);
            // With range 1024 the span is split into 1023 steps. Values from -5 to 5.23 give a
            // step of 0.01, and 0 maps to index 500.
            step = (maxVal - minVal) / (range - 1);
            int[] bVals = new int[vals.Length];
            if (!Math2.NearZero(step, 1e-13))
            {
                for (int i = 0; i < vals.Length; i++)
                {
                    float val = vals[i];
                    // Truncation means a decoded value falls short of the original by up to about
                    // one step. A near-zero step leaves every index at 0.
                    bVals[i] = (int)((val - minVal) / step);
                }
            }
            return bVals;
        }
    }
}
