/*
 * Small static helpers for importing geometry: copying slices of vertex arrays, creating arrays
 * filled with default vectors, moving or mirroring positions in place, and converting colours to
 * RGB float triples in the 0 to 1 range.
 */
using System.Drawing;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;

namespace BelviTec
{
    class ImportHelper
    {
        /// <summary>
        /// Multiplying a byte channel by this maps 0–255 onto 0–1.
        /// </summary>
        private const float ColorRatio = 1.0f / 255.0f;

        /// <summary>
        /// Copies len elements starting at start; a null source gives null, and start + len must
        /// not exceed the source length.
        /// </summary>
        public static Vector3[] ExtractSubVector3Array(Vector3[] vs, int start, int len)
        {
            if (vs == null) return null;
            Vector3[] result = new Vector3[len];
            for (int a = 0; a < len;a++)
            {
                result[a] = vs[start + a];
            }
            return result;
        }

        public static Vector2[] ExtractSubVector2Array(Vector2[] vs, int start, int len)
        {
            if (vs == null) return null;
            Vector2[] result = new Vector2[len];
            for (int a = 0; a < len; a++)
            {
                result[a] = vs[start + a];
            }
            return result;
        }

        /// <summary>
        /// Every slot gets its own new Vector2, so no element is left unset.
        /// </summary>
        public static Vector2[] CreateEmptyVector2Array(int vertCount)
        {
            Vector2[] uvs = new Vector2[vertCount];
            for (int a = 0; a < vertCount;a++)
            {
                uvs[a] = new Vector2();
            }
            return uvs;
        }

        public static Vector3[] CreateEmptyVector3Array(int vertCount)
        {
            Vector3[] vs = new Vector3[vertCount];
            for (int a = 0; a < vertCount; a++)
            {
                vs[a] = new Vector3();
            }
            return vs;
        }

        /// <summary>
        /// Translates positions in place; each element is written back, so the array itself is
        /// changed.
        /// </summary>
        public static void TransformVector3Array(Vector3[] vs, Vector3 offset)
        {
            for (int a = 0; a < vs.Length; a++)
            {
                Vector3 pos = vs[a];
                pos.X += offset.X;
                pos.Y += offset.Y;
                pos.Z += offset.Z;
                vs[a] = pos;
            }
        }

        /// <summary>
        /// Negates Z in place, mirroring positions across the XY plane.
        /// </summary>
        public static void ReverseZCoord(Vector3[] vs)
        {
            for (int a = 0; a < vs.Length; a++)
            {
                Vector3 pos = vs[a];
                pos.Z = -pos.Z;
                vs[a] = pos;
            }
        }

        /// <summary>
        /// Alpha is dropped; for example, R = 255 gives 1.0 and R = 128 gives about 0.502.
        /// </summary>
        public static float[] ColorToRgbFloats(Color color)
        {
            return new float[] { color.R * ColorRatio, color.G * ColorRatio, color.B * ColorRatio };
        }

        /// <summary>
        /// Null gives null; only the first three values from ToFloats are kept, so any fourth value
        /// is dropped.
        /// </summary>
        public static float[] ColorToRgbFloats(ColorF color)
        {
            if (color == null) return null;
            float[] floats = new float[3];
            float[] s = color.ToFloats();
            floats[0] = s[0]; floats[1] = s[1]; floats[2] = s[2];
            return floats;
        }
    } // End of ImportHelper;
}
