/*
 * Converts the .osgb files in one source directory into mesh files in a destination directory and
 * builds that directory's JSON index. ConvertOneDir filters the file list by MaxLevel, then calls
 * ReadNextGroups repeatedly; each call loads the next batch of up to ten groups and advances a
 * shared file index. Every loaded group is also passed to one TileLayerConfigWriter, which is
 * reset before the loop and only adjusts and writes the index after all batches are done. MaxLevel
 * is static, so TileLayerConfigWriter reads the same value when it trims the index.
 */
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class OsgConvert
    {/// <summary>
        /// 可测试参数：只转换小于等于此级别的模型，
        /// 如输入18，输出RL18_L原始模型，
        /// 输入20则输出0,_L,RL18_L
        /// </summary>
        public static int MaxLevel = 0;

        /// <summary>
        /// Loads files from startIndex onward until maxCount groups have loaded or the list ends,
        /// and leaves startIndex just past the last file tried. With 25 files and maxCount 10, the
        /// calls return 10, 10 and 5 groups, then an empty list; files that fail to load make those
        /// counts smaller.
        /// </summary>
        private static List<TileMeshGroup> ReadNextGroups(
            string[] fileNames
            , ref int startIndex
            , int maxCount
            , TileLayerConfigWriter configWriter)
        {
            List<TileMeshGroup> groups = new List<TileMeshGroup>();

            int totalCount = fileNames.Length;
            while (startIndex < totalCount)
            {
                TileMeshGroup group = OsgMeshSource.FromFile(fileNames[startIndex++]);

                if (group != null)
                {
                    groups.Add(group);
                   configWriter.AppendInfoFromOsgGroup(group);

                    // The limit counts only groups that loaded, so a null result is skipped and
                    // another file is read in its place.
                    if (groups.Count >= maxCount) break;
                }
            }
            return groups;
        }

        /// <summary>
        /// 如果设置了最大级别（MaxLevel），就只转换级别不高于它的文件
        /// </summary>
        /// <param name="fileNames"></param>
        /// <returns></returns>
        private static string[] FilterFilesByLevel(string[] fileNames)
        {
            if (fileNames == null) return null;
            // With no limit set, the same array comes back unchanged.
            if (MaxLevel <= 0) return fileNames;
            List<string> fileNames2 = new List<string>();
            for (int i = 0; i < fileNames.Length; i++)
            {
                // 过滤掉高于指定级别的文件
                if (TopHelper.ExtractLevel(Path.GetFileNameWithoutExtension(fileNames[i])) <= MaxLevel)
                    fileNames2.Add(fileNames[i]);
            }
            return fileNames2.ToArray();
        }

        public static void ConvertOneDir(string srcDir, string destDir, System.ComponentModel.BackgroundWorker worker)
        {
            // destDir is passed by ref, so the later steps use whatever form CheckDir leaves it
            // in.
            StorageHelper.CheckDir(ref destDir);
            
            string[] fileNames = System.IO.Directory.GetFiles(srcDir, "*.osgb");
            fileNames = FilterFilesByLevel(fileNames);

            // An empty or missing file list returns before any index is started or written.
            if (fileNames == null || fileNames.Length == 0) return;

            var configWriter = new TileLayerConfigWriter();
            configWriter.StartOneDirIndexTask();

            int idx = 0;
            List<TileMeshGroup> groups;
            int count = 10;
            
            TileMeshXzFileWriter writer = new TileMeshXzFileWriter(false,true);
            // The loop ends on the first empty batch, which happens only once idx has reached the
            // end of the list.
            while ((groups = ReadNextGroups(fileNames, ref idx, count,configWriter)).Count > 0)
            {
                worker.ReportProgress(1);
                writer.WriteMeshGroupArray(destDir, groups);
            }

            string rootNodeName = StringHelper.ExtractFinalDirectoryNamePart(destDir);
            // This runs after all batches because the bounds correction needs the entries gathered
            // from every group.
            configWriter.AdjustAndWriteJsonIndex(destDir, rootNodeName);
        }

    }


}
