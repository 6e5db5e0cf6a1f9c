/*
 * Copies texture images between directories, either by material number or by redirecting each file
 * through the default duplicate mapping kept by ImageDupHelper.
 */
using System.Collections.Generic;

using System.IO;



using FreeImageAPI;

using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;

using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Texture;

namespace BelviTec
{
    class ImageCopyHelper
    {
        public static void CopyMaterialNos(string srcSceneDir, string srcTextureDir, List<int> materialNos, string destDir)
        {
            string[] names = BimJsonScene.LoadMaterialNamesFile(srcSceneDir);
            srcTextureDir = StorageHelper.ToValidDir(srcTextureDir);
            destDir = StorageHelper.ToValidDir(destDir);
            for (int i = 0; i < materialNos.Count; i++)
            {
                // The material names file is indexed by material number, and each name is also the
                // texture's file name in both directories.
                string name = names[materialNos[i]];
                string srcFile = srcTextureDir + name;
                string destFile = destDir + name;
                // Existing destination files are overwritten.
                File.Copy(srcFile, destFile, true);
            }
        }

        public static void CopyWithDupMapping(string srcDir, string destDir)
        {
            StorageHelper.CheckDir(ref destDir);
            StorageHelper.CreateDirTrunc(destDir);

            string[] names = Directory.GetFiles(srcDir, "*.*");
            foreach (string srcName in names)
            {
                // A mapped file resolves to the key image in the default source directory; an
                // unmapped one gives an empty string and is copied as is.
                string srcFile1 = ImageDupHelper.GetDefaultImageFile(srcName);
                if (string.IsNullOrEmpty(srcFile1))
                    srcFile1 = srcName;
                // The destination takes the resolved file's name, so every duplicate of one key
                // lands on the same key-named file, and later copies overwrite earlier ones.
                string destName = destDir + Path.GetFileName(srcFile1);
                File.Copy(srcFile1, destName, true);
            }
        }

    }
}
