/*
 * A scene material carries its number in the scene's material list, optional colour and texture
 * block assignments, and a wrap mode that starts at -1. It also offers helpers that switch the
 * texture output suffix or fall back to plain gray. Two equality and naming helpers let BimScene
 * and the sorter group materials by colour and transparency.
 */
using Ralrarix.Kernel.Helper;
using Ralrarix.ToolLib;
using System.Drawing;

namespace BelviTec
{
    class BimMaterial : BimMaterialData
    {
        /// <summary>
        /// Index of this material in BimScene's material list; GetMaterial looks it up by this
        /// number.
        /// </summary>
        public readonly int No;
        public TextureBlockInfo ColorBlockInfo;
        public TextureBlockInfo TexBlockInfo;
        /// <summary>
        /// Stays -1 until BimScene.SetLodMapping assigns a value; the mesh sorter orders by it.
        /// </summary>
        public int Wrap = -1;

        public BimMaterial(int no, BimMaterialData data)
            : base(data.Name, data.Diffuse, data.Opacity, data.TextureFile)
        {
            No = no;
        }

        /// <summary>
        /// Has no effect on untextured materials, which keep an empty suffix.
        /// </summary>
        public void SetAsJpeg()
        {
            if (!string.IsNullOrEmpty(TextureFile)) TextureSuffix=".jpg";
        }

        public void SetAsPng()
        {
            if (!string.IsNullOrEmpty(TextureFile)) TextureSuffix = ".png";
        }

        /// <summary>
        /// Textured materials become plain gray: Color.Gray (128,128,128) gives about 0.502 per
        /// channel, and the suffix is cleared.
        /// </summary>
        public void SetAsColorMaterial()
        {
            if (!string.IsNullOrEmpty(TextureFile)) 
            {
                Diffuse = ImportHelper.ColorToRgbFloats(Color.Gray);
                TextureSuffix = "";
            }
        }

        /// <summary>
        /// Judges by the source TextureFile extension (case-insensitive .png) or by any opacity
        /// below 1, so an opaque material with a PNG texture still counts as transparent.
        /// </summary>
        public bool IsTransparent()
        {
            return StringHelper.ExtractFileSuffix(TextureFile).ToLower() == ".png" || Opacity < 1;
        }

        public bool IsEqualColor(BimMaterial other)
        {
            return IsEqualColor(Diffuse, other.Diffuse) && Opacity == other.Opacity;
        }

        /// <summary>
        /// Two null colours are equal, a null and a non-null are not, and arrays of different
        /// length are unequal; channels are compared by exact float equality.
        /// </summary>
        private static bool IsEqualColor(float[] color1, float[] color2)
        {
            if (color1 == null && color2 == null) return true;
            if (color1 != null && color2 != null)
            {
                if (color1.Length != color2.Length) return false;
                for (int a = 0; a < color1.Length; a++)
                {
                    if (color1[a] != color2[a]) return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a hash key from truncated 0–255 channel values joined by underscores, with
        /// opacity last; for example, {0.5,0.5,0.5} at opacity 1 gives "127_127_127_255". A null
        /// diffuse gives "", which BimScene never registers as a key.
        /// </summary>
        public static string ToColorName(float[] diffuse, float opacity)
        {
            if (diffuse == null) return "";

            string name = "";
            for (int a = 0; a < diffuse.Length; a++)
            {
                name += ((int)(diffuse[a] * 255)).ToString() + "_";
            }

            name += ((int) (opacity * 255)).ToString();

            return name;
        }
    } // End of BIMMaterial;
}
