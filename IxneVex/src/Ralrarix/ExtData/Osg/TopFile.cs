/*
 * Locates the per-folder top tile files used as root meshes, and can also dump the textures of one
 * folder's tiles. FindRootMeshes walks each immediate subfolder. For each one, FindOneTopFile
 * starts at that folder's own tile file and follows single-child links until it reaches a file
 * whose level, taken from its name, is at least the requested minimum. Only files that yield a
 * ready TopMesh are returned. ExtractTextures is separate: it reads every .osgb file in one
 * folder, writes each mesh texture whose path resolves inside the destination, and logs one line
 * per mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrarix.ExtData.Osg;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Newtonsoft.Json;

namespace Ralrarix.ExtData.Osg
{
    class TopFile
    {
        public static void ExtractTextures(string srcDir, string destDir)
        {
            destDir = StorageHelper.ToValidDir(destDir);
            StorageHelper.CreateDir(destDir);

            string fileNamePart = StringHelper.ExtractFinalDirectoryNamePart(srcDir);
            // The report file is named after the source folder's final name part plus _Info.txt.
            // It gets one line per mesh, including meshes whose texture was not written.
            StreamWriter sw = new StreamWriter(destDir + @"\" + fileNamePart + "_Info.txt");
            var allFileNames = Directory.GetFiles(srcDir, "*.osgb");
            foreach (var fileName in allFileNames)
            {
                OsgMeshGroup group = OsgMeshReader.Read(fileName);
                if (group != null && group.Meshes.Count > 0)
                {
                    foreach (var mesh in group.Meshes)
                    {
                        // The texture name comes from the tile file, so the write happens only
                        // when the combined path still resolves inside destDir.
                        if (IsPathInsideDir(destDir, destDir + mesh.TextureFileName))
                        {
                            StorageHelper.WriteFileData(destDir + mesh.TextureFileName, mesh.TextureData, true);
                        }
                        string info = string.Format("{0} radius:{1} texSize:{2} triCount:{3} ",
                            group.Name, mesh.Radius, mesh.TextureData.Length, mesh.Triangles.Length);
                        if (mesh.RangeList != null && mesh.RangeList.Length>0)
                        {
                            info += " rangeList:";
                            foreach (var range in mesh.RangeList)
                            {
                                info += range + " ";
                            }
                        }
                        sw.WriteLine(info);
                    }
                }
            }
            sw.Close();
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath, which removes .. segments. The result must
        /// start with the base plus a separator and be longer than it. For base C:\out\,
        /// C:\out\a.jpg passes, while C:\out\..\a.jpg becomes C:\a.jpg and fails. A path equal to
        /// the base itself also fails. An empty dir stands for the current directory, and path is
        /// then taken relative to it.
        /// </summary>
        private static bool IsPathInsideDir(string dir, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(string.IsNullOrEmpty(dir) ? baseFull + path : path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) && full.Length > baseFull.Length;
        }

        private static string FindOneTopFile(string srcDir, int minTopLevel)
        {
            srcDir = StorageHelper.ToValidDir(srcDir);

            String subDirName = StringHelper.ExtractFinalDirectoryNamePart(srcDir);

            OsgMeshGroup group = OsgMeshReader.Read(srcDir + subDirName + ".osgb");

            List<OsgMesh> discardMeshes;
            // The walk continues only while exactly one splitable mesh is found. Zero or several
            // splitable meshes, an unreadable file, or a mesh without range data all end it, and
            // an empty string is returned.
            while (group != null && (discardMeshes = group.GetSplitableMeshes()).Count == 1)
            {
                OsgMesh mesh = discardMeshes[0];
                if (mesh.RangeDataList == null || mesh.RangeDataList.Length == 0)
                {
                    break;
                }
                // Only the first child reference is followed. With minTopLevel 15, a child whose
                // name yields level 15 or more is returned without being read. Otherwise it is
                // read and the loop continues from it.
                string sonFileNameWithoutRoot = mesh.RangeDataList[0];
                string sonFileName = srcDir + sonFileNameWithoutRoot;
                int levelInfile = TopHelper.ExtractLevel(sonFileNameWithoutRoot);
                if (levelInfile >= minTopLevel)
                {
                    return sonFileName;
                }
                group = OsgMeshReader.Read(sonFileName);
            }
            return "";
        }

        public static List<TopMesh> FindRootMeshes(string srcDir,ILongTaskListener listener, int minTopLevel)
        {
            List<TopMesh> result = new List<TopMesh>();
            string[] allSubDir = Directory.GetDirectories(srcDir);
            if (allSubDir == null)
            {
                return result;
            }

            int total = allSubDir.Length;
            for (int i = 0; i < total; ++i)
            {
                if (listener != null)
                {
                    // Progress is reported before each folder is read, so the last report shows
                    // index total-1.
                    listener.OnProgress(null, new LongTaskEventArgs("建顶", total, i, "读取文件"));
                }

                string fileName = FindOneTopFile(allSubDir[i], minTopLevel);
                if (!String.IsNullOrEmpty(fileName))
                {
                    TopMesh topMesh = new TopMesh(fileName);
                    // Folders whose file yields no TopMesh reporting IsReady are skipped, so the
                    // result can be shorter than the folder count.
                    if (topMesh.IsReady)
                    {
                        result.Add(topMesh);
                    }
                }
            }
            return result;
        }

    }
}
