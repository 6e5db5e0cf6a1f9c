/*
 * Static helpers that classify texture files by extension and map between a source texture name
 * and its stored name, where anything other than PNG or JPEG keeps its old suffix with ".jpg"
 * appended.
 */
using System;
using Ralrarix.Kernel.Helper;
using System.IO;

namespace Ralrarix.ToolLib.Texture
{
    static class TextureGlobal
    {

        public static bool IsLodImageFile(string dataFileName)
        {
            // Case-insensitive; a name without extension yields an empty string and returns false.
            string ext = Path.GetExtension(dataFileName).ToLower();
            if (ext == ".jpg" || ext == ".png" || ext == ".bmp" || ext == ".tga" || ext == ".tif")
            {
                return true;
            }
            return false;
        }
        public static bool CanConvertToPng(string dataFileNameOrExt)
        {
            dataFileNameOrExt = dataFileNameOrExt.ToLower();
            // Matches the suffix anywhere in the lowercased text, so both ".tga" and
            // "wall.tga.jpg" return true.
            if (dataFileNameOrExt.IndexOf(".tga") >= 0 || dataFileNameOrExt.IndexOf(".tif") >= 0)
            {
                return true;
            }
            return false;
        }
        public static string GetVerifiedTextureFileName(string textureFile)
        {
            string newTextureFile = "";
            string ext = StringHelper.ExtractFileSuffix(textureFile).ToLower();
            if (ext == ".png" || ext == ".jpg")
            {
                newTextureFile = textureFile;
            }
            else
            {
                string path = StringHelper.ExtractDirectoryOnly(textureFile);
                string name = StringHelper.ExtractFileNameWithoutSuffix(textureFile);
                // For example suffix ".tga" and name "wall" give "wall.tga.jpg" after the
                // directory part, lowercased below.
                newTextureFile = path + name + ext + ".jpg";
            }
            return newTextureFile.ToLower();
        }
        public static string GetRawNameFromVerifiedName(string fileNameOnly)
        {
            if (string.IsNullOrEmpty(fileNameOnly))
            {
                return fileNameOnly;
            }
            fileNameOnly = fileNameOnly.ToLower();
            // Undoes GetVerifiedTextureFileName for .tga, .bmp and .tif only; other doubled
            // suffixes stay as they are.
            fileNameOnly = fileNameOnly.Replace(".tga.jpg", ".tga");
            fileNameOnly = fileNameOnly.Replace(".bmp.jpg", ".bmp");
            fileNameOnly = fileNameOnly.Replace(".tif.jpg", ".tif");
            return fileNameOnly;
        }
    }
}
