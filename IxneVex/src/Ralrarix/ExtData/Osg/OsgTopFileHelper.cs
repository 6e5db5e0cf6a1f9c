/*
 * Reads OSGB tile directories to find the files that become root meshes of the top pyramid, and
 * can also dump every mesh texture with a text summary. FindRootMeshes walks each non-empty
 * subdirectory, asks FindOneTopFile for that directory's entry files and wraps each one as a
 * RefTileMesh. FindOneTopFile descends from the file named after the directory through nodes with
 * exactly one splitable mesh. It uses GetSubNodeWithTexture to replace children that carry no
 * texture. Every walk follows only the first entry of a mesh's RangeDataList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Texture;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;
using FreeImageAPI;

namespace Ralrarix.ExtData.Osg
{


    class OsgTopFileHelper
    {
        // 分离原始的纹理
        public static void ExtractTextures(string srcDir, string destDir)
        {
            // Output paths below are built as destDir plus a file name, so destDir is normalized
            // before any file is written.
            destDir = destDir.ToValidDir();
            StorageHelper.CreateDir(destDir);
            string name = StringHelper.ExtractFinalDirectoryNamePart(srcDir);
            using (var logWriter = new StreamWriter(destDir+"\\"+name + "_Info.txt"))
            {
                var names = Directory.GetFiles(srcDir, "*.osgb");
                foreach (var fileName in names)
                {
                    var group = OsgMeshSource.FromFile(fileName);
                    // Files that fail to load or hold no meshes are skipped without writing a log
                    // line.
                    if (group == null || group.Meshes.Count <= 0)
                    {
                        continue;
                    }
                    foreach (var mesh in group.Meshes)
                    {
                        StorageHelper.WriteFileData(destDir + Path.GetFileName(mesh.TextureFileName), mesh.TextureData, true);
                        // One line per mesh: group name, radius, texture byte count and triangle
                        // count, followed by the range list when it is present.
                        string info = string.Format("{0} radius:{1} texSize:{2} triCount:{3} ", group.Name,
                            mesh.Radius, mesh.TextureData.Length, mesh.Triangles.Length);

                        if (mesh.RangeList != null && mesh.RangeList.Length != 0)
                        {
                            info += " rangeList:";
                            foreach (var t in mesh.RangeList)
                            {
                                info += t + " ";
                            }
                        }
                        logWriter.WriteLine(info);

                        // Only textures that decode get the filled copy; the raw bytes above are
                        // written either way.
                        var img = TextureHelper.OpenImage(mesh.TextureData);
                        if (img != null)
                        {
                            // The filled image is checked against a minimum size of 512 and saved
                            // as JPEG with a Fill_ prefix next to the raw texture; the image is
                            // disposed only on this path.
                            img = TileTextureHelper.FillBlackPixels(img);
                            TextureHelper.VerifyMinSizeTextureInPlace(img, 512);
                            string destFile = destDir + @"Fill_" + Path.GetFileName(mesh.TextureFileName);
                            var texBytes = TextureHelper.ToJpegBytes(img);
                            StorageHelper.WriteFileData(destFile, texBytes, true);
                            img.Dispose();
                        }
                    }
                }
            }
        }
        // 找到子节点中的一个有纹理的节点
        static string GetSubNodeWithTexture(string srcDir, string nodeName)
        {
            var group = OsgMeshSource.FromFile(srcDir + nodeName);
            List<TileMesh> splitMeshes;
            // Follows the chain while the loaded node has exactly one splitable mesh; a failed
            // load, a branch or a missing range list ends the search with an empty string.
            while (group != null && (splitMeshes = group.GetSplitableMeshes()).Count == 1)
            {
                var mesh = splitMeshes[0];
                if(mesh.RangeDataList == null || mesh.RangeDataList.Length == 0)
                {
                    return "";
                }
                string nextNodeFile = mesh.RangeDataList[0];
                string nextNodePath = srcDir + nextNodeFile;
                // Returns the child file name referenced by the first mesh that carries texture
                // bytes, not the file that mesh was read from.
                if(mesh.TextureData.Length> 0)
                {
                    return nextNodeFile;
                }
                group = OsgMeshSource.FromFile(nextNodePath);
            }
            return "";
        }

        // 找到一个的顶级文件。顶级文件要么是最上级模型
        // 要么是有足够多文件的模型（大于minTopLevel)
        static List<string> FindOneTopFile(string srcDir, int minTopLevel)
        {
            srcDir = srcDir.ToValidDir();
            string tile = StringHelper.ExtractFinalDirectoryNamePart(srcDir);
            // The start file is named after the directory itself, e.g. a directory Tile_A yields
            // Tile_A.osgb inside it.
            var topName = srcDir + tile + ".osgb";
            var topMesh = OsgMeshSource.FromFile(topName);
            List<TileMesh> splitMeshes;
            List<string> result = new List<string>();

            while (topMesh != null && (splitMeshes = topMesh.GetSplitableMeshes()).Count == 1)
            {
                var mesh = splitMeshes[0];
                if (mesh.RangeDataList == null || mesh.RangeDataList.Length == 0)
                {
                    break;
                }

                string nextNodeFile = mesh.RangeDataList[0];
                string nextNodePath = srcDir + nextNodeFile;
                // A child at or above minTopLevel ends the descent at once and becomes the only
                // entry file; with minTopLevel 15, a child whose extracted level is 15 is returned
                // alone.
                if (TopHelper.ExtractLevel(nextNodeFile) >= minTopLevel)
                {
                    result.Add(nextNodePath);
                    return result;
                }
                topMesh = OsgMeshSource.FromFile(nextNodePath);
            }

            // Reached when the chain branches into several or no splitable meshes, or when a mesh
            // has no range list; each usable child then becomes an entry file.
            if (topMesh != null)
            {
                splitMeshes = topMesh.GetSplitableMeshes();
                for (int i = 0; i < splitMeshes.Count; i++)
                {
                    TileMesh mesh = splitMeshes[i];
                    if(mesh.RangeDataList == null || mesh.RangeDataList.Length == 0)
                    {
                        continue;
                    }
                    string nextNodeFile = mesh.RangeDataList[0];
                    // A child without texture bytes is swapped for the first textured file below
                    // it; if none is found, the original child is kept.
                    if(mesh.TextureData.Length == 0)
                    {
                        string texNode = GetSubNodeWithTexture(srcDir, nextNodeFile);
                        if(!string.IsNullOrEmpty(texNode))
                        {
                            nextNodeFile = texNode;
                        }
                    }

                    // Guards against an empty name taken from the range list itself.
                    if(string.IsNullOrEmpty(nextNodeFile))
                    {
                        continue;
                    }
                    string nextNodePath = srcDir + nextNodeFile;
                    result.Add(nextNodePath);
                }
                return result;
            }
            // Reached only when a load during the walk returned null; the directory's top file
            // name is returned, and FindRootMeshes drops it if its RefTileMesh is not ready.
            result.Add(topName);
            return result;
        }


        public static List<RefTileMesh> FindRootMeshes(string srcDir,ILongTaskListener listener, int minTopLevel)
        {
            var result = new List<RefTileMesh>();
            var subDirs = DirectoryHelper.GetNonEmptyOsgbSubDirs(srcDir, listener);
            // A null directory list yields an empty result rather than null.
            if (subDirs == null)
            {
                return result;
            }
            var reader = new OsgTileMeshReader();
            int totalCount = subDirs.Length;
            for (int i = 0; i < totalCount; i++)
            {
                if (listener != null)
                {
                    // Progress is reported before each directory, so the index passed is the
                    // number of directories already done.
                    listener.OnProgress(null, new LongTaskEventArgs("建顶", totalCount, i, "读取文件"));
                }
                var fileNames = FindOneTopFile(subDirs[i], minTopLevel);
                foreach(var fileName in fileNames)
                {
                    if(string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }
                    // One reader instance is shared by every RefTileMesh created here; meshes
                    // whose IsReady is false are left out.
                    var mesh = new RefTileMesh(fileName, reader);
                    if (mesh.IsReady)
                    {
                        result.Add(mesh);
                    }
                }

            }
            return result;
        }
    }

}
