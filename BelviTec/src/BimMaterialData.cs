/*
 * Holds one material's colours, opacity and texture path; the constructor sets only the diffuse
 * colour and either splits a non-empty texture path into a suffix or clears it.
 */
using System.IO;

namespace BelviTec
{
    class BimMaterialData
    {
        internal readonly string Name;

        public float[] Diffuse;
        public float[] Ambient;
        public float[] Specular;
        public float[] Emissive;
        public readonly float Opacity =1.0f;

        public readonly string TextureFile;
        public string TextureSuffix;

        public BimMaterialData(string name, float[] diffuse, float opacity, string textureFile)
        {
            Name = name;
            Diffuse = diffuse;
            Opacity = opacity;
            TextureFile = textureFile;
            if (!string.IsNullOrEmpty(TextureFile))
            {
                var strippedFile = Path.GetFileNameWithoutExtension(textureFile).Trim();
                // "tex/.png" strips to an empty name, so TextureFile becomes "" and TextureSuffix
                // stays null; "tex/wall.jpg" keeps its path and gets the suffix ".jpg".
                if (string.IsNullOrEmpty(strippedFile))
                {
                    TextureFile = "";
                }
                else
                {
                    TextureSuffix = Path.GetExtension(TextureFile);
                }
            }
        }
    }
}
