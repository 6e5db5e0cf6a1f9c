/*
 * Writes tile layer JSON from OSGB data in two ways. CreateConfigFile handles each non-empty
 * subdirectory under Data. It starts from that subdirectory's root file and follows a chain of
 * single-child files, reading at most three groups, then writes one layer config with the
 * projection of the source directory. The per-directory index path is stateful:
 * StartOneDirIndexTask clears the entry list and the bounds table, AppendInfoFromOsgGroup is
 * called for each loaded group, and AdjustAndWriteJsonIndex writes the index after the adjustment.
 * That adjustment gives each entry the bounds of the mesh that lists its file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Tile;
using Ralrarix.ToolLib;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 瓦片配置写法类
    /// </summary>
    class TileLayerConfigWriter : TileInfoWriter
    {
        private List<TileInfo> _infos = new List<TileInfo>();
        /// <summary>
        /// Keys are file names without extension, so a later mesh that lists the same name replaces
        /// the earlier entry.
        /// </summary>
        private Hashtable<string, TileInfoBase> _hashCenterInfos = new Hashtable<string, TileInfoBase>();

        /// <summary>
        /// 通过源数据的根目录，解析得到layer的配置文件
        /// </summary>
        public void CreateConfigFile(string srcDir, string destDir,ILongTaskListener listener = null)
        {
            //获取根数据目录Data下的所有非空子目录(_L)，作为需要处理的根目录数组
            var fileNames = DirectoryHelper.GetNonEmptyOsgbSubDirs(
                StorageHelper.ToValidDir(srcDir) + "Data\\",null);

            // When no subdirectories are returned, nothing is created, not even destDir.
            if (fileNames == null) return;

            StorageHelper.CheckDir(ref destDir);
            TileLayerConfig config = new TileLayerConfig();
            List<TileInfoGroup> groups = new List<TileInfoGroup>();

            int total = fileNames.Length;
            int idx = 0;
            string taskName = "生成配置";
            for (int i = 0; i < fileNames.Length; i++)
            {
                idx++;
                // Progress is reported before each directory with a 1-based count, for example 3
                // of 5.
                if (listener != null)
                    listener.OnProgress(this, new LongTaskEventArgs(taskName, total, idx, "目录"));
                string dirName=fileNames[i];
                string rootFileNameOnly = StringHelper.ExtractFinalDirectoryNamePart(dirName);

                TileInfoGroup oneGroup = CreateOneGroup(dirName, rootFileNameOnly);
                groups.Add(oneGroup);
            }
            
            // The projection is taken from the source root, not from each subdirectory.
            TileProjection proj = TilesetMetaInfo.ProjectionFromDir(srcDir);
            config.Projection = proj;
            config.Groups = groups.ToArray();

            WriteJsonConfig(config, destDir, "");
        }

        private static string GetOsgFileName(string srcDir, string rootFileNameOnly)
        {
            // Joins with a backslash and appends the extension, so "A" and "Tile" give
            // "A\Tile.osgb".
            return srcDir + "\\" + rootFileNameOnly + ".osgb";
        }

        private TileInfoGroup CreateOneGroup(string srcDir, string rootFileNameOnly)
        {
            TileInfoGroup oneGroup = new TileInfoGroup();

            oneGroup.Root = rootFileNameOnly;

            List<TileMeshGroup> allGroups = new List<TileMeshGroup>();
            TileMeshGroup tmpMeshGroup = null;
            List<TileMesh> TileMeshes = new List<TileMesh>();

            // The chain advances only while a group has exactly one splitable mesh that lists
            // exactly one file. If the root's one mesh lists one child and that child lists two
            // files, two groups are read. A file that fails to load also ends the chain.
            do
            {
                tmpMeshGroup = OsgMeshSource.FromFile(GetOsgFileName(srcDir, rootFileNameOnly));

                if (tmpMeshGroup == null) break;
                allGroups.Add(tmpMeshGroup);

                TileMeshes = tmpMeshGroup.GetSplitableMeshes();
                if (TileMeshes.Count != 1)
                {
                    break;
                }
                TileMesh firstMesh = TileMeshes[0];
                if (firstMesh.RangeDataList == null || firstMesh.RangeDataList.Length != 1)
                {
                    break;
                }
                rootFileNameOnly = Path.GetFileNameWithoutExtension(firstMesh.RangeDataList[0]);

            } while (allGroups.Count < 3);

            List<TileInfo> infoItems = new List<TileInfo>();
            Hashtable<string , TileInfoBase> hashCenterInfos = new Hashtable<string ,TileInfoBase>();
            
            for (int i = 0; i < allGroups.Count; i++)
            {
                TileMeshGroup group = allGroups[i];
                //计算每个子组，放到TileInfo中
                var info = TileInfo.CreateFromMeshGroup(group);
                // A group whose TileInfo comes back null is left out and records no bounds for its
                // children.
                if (info != null)
                {
                    infoItems.Add(info);
                    // This records bounds for the files the group lists, so a later group in the
                    // chain gets the bounds of the mesh that points to it. The root keeps its own
                    // bounds unless some group lists its name.
                    AppendItemCenterInfo(hashCenterInfos, group);
                }
            }
            AdjustCenterRadius(hashCenterInfos,infoItems);
            oneGroup.Infos = infoItems.ToArray();

            return oneGroup;
        }


        /// <summary>
        /// 读取第N层模型组的列表（第0层为根模型）
        /// </summary>
        private static List<TileMeshGroup> ReadLevelGroupsRecursive(string srcDir, 
            List<TileMeshGroup> fatherGroups,int curLevel,int maxLevel)
        {
            // For each father, adds its direct children and then, while curLevel is below
            // maxLevel, all deeper descendants. Starting at level 0 with maxLevel 1, that means
            // children and grandchildren.
            List<TileMeshGroup> subGroupsAll = new List<TileMeshGroup>();
            foreach (TileMeshGroup fatherGroup in fatherGroups)
            {
                List<TileMeshGroup> subGroups = ReadSubGroups(srcDir, fatherGroup);
                subGroupsAll.AddRange(subGroups);
                if (curLevel < maxLevel)
                {
                    subGroupsAll.AddRange(ReadLevelGroupsRecursive(srcDir, subGroups, curLevel + 1, maxLevel));
                }
            }
            return subGroupsAll;
        }

        /// <summary>
        /// 读取模型组中网格的子网格，来自对RangeList字符串的解析
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="fatherGroup"></param>
        /// <returns></returns>
        private static List<TileMeshGroup> ReadSubGroups(string srcDir, TileMeshGroup fatherGroup)
        {
            // Child files are looked up in srcDir itself, and any that fail to load are skipped.
            List<TileMeshGroup> groups = new List<TileMeshGroup>();
            foreach (TileMesh tileMesh in fatherGroup.Meshes)
            {
                if (tileMesh.RangeDataList != null)
                {
                    foreach (string spliteFileName in tileMesh.RangeDataList)
                    {
                        string rootFileNameOnly = Path.GetFileNameWithoutExtension(spliteFileName);
                        TileMeshGroup group = OsgMeshSource.FromFile(GetOsgFileName(srcDir, rootFileNameOnly));
                        if (group != null)
                        {
                            groups.Add(group);
                        }
                    }
                }
            }
            return groups;
        }

        #region 输出单个目录的Json索引文件

        /// <summary>
        /// 开始单个目录的任务
        /// </summary>
        public void StartOneDirIndexTask()
        {
            // Must be called before each directory, or entries from the previous directory stay in
            // the index.
            _infos = new List<TileInfo>();
            _hashCenterInfos = new Hashtable<string, TileInfoBase>();
        }

        public void AppendInfo(TileInfo info)
        {
            // A null entry is ignored, and no bounds are recorded for it.
            if (info == null) return;
            _infos.Add(info);
        }

        public void AppendInfoFromOsgGroup(TileMeshGroup group)
        {
            if (group == null || group.Meshes.Count <= 0) return;
            // Empty groups, and groups that IsLeafNode accepts, add neither an entry nor bounds.
            if (IsLeafNode(group)) return;

            var info = TileInfo.CreateFromMeshGroup(group);
            _infos.Add(info);
            AppendItemCenterInfo(_hashCenterInfos, group);
        }

        /// <summary>
        /// 遍历获取该组内TIN模型的Bounds信息，包括模型被切分的情况
        /// </summary>
        /// <param name="hashCenterInfos"></param>
        /// <param name="group"></param>
        private void AppendItemCenterInfo(Hashtable<string, TileInfoBase> hashCenterInfos, TileMeshGroup group)
        {
            foreach (TileMesh mesh in group.Meshes)
            {
                if (mesh.RangeDataList != null)
                {
                    foreach (string spliteFileName in mesh.RangeDataList)
                    {
                        string rootFileNameOnly = Path.GetFileNameWithoutExtension(spliteFileName);
                        // The value is the bounds and triangle count of the whole listing mesh,
                        // and it is stored under each file name that mesh lists.
                        hashCenterInfos[rootFileNameOnly] =
                            new TileInfoBase(rootFileNameOnly, mesh.Bounds,mesh.Triangles.Length);
                    }
                }
                
            }
        }

        /// <summary>
        /// 调整外接球的半径更正确 
        /// </summary>
        /// <param name="hashCenterInfos"></param>
        /// <param name="infoItems"></param>
        private void AdjustCenterRadius(Hashtable<string, TileInfoBase> hashCenterInfos, List<TileInfo> infoItems)
        {
            for (int i = 0; i < infoItems.Count; i++)
            {
                var info = infoItems[i];
                // When the lookup gives null, the entry keeps the bounds computed from its own
                // mesh.
                var centerInfo = hashCenterInfos[info.FileName];
                if (centerInfo != null)
                {
                    info.Bounds = centerInfo.Bounds;
                }
            }
        }

        /// <summary>
        /// 调用此函数时才去调整此前的结果
        /// </summary>
        /// <param name="destDir"></param>
        /// <param name="rootNodeName"></param>
        public void AdjustAndWriteJsonIndex(string destDir, string rootNodeName)
        {
            AdjustCenterRadius(_hashCenterInfos, _infos);
            WriteJsonIndex(destDir, rootNodeName, _infos);
        }

        public static void WriteJsonIndex(string destDir, string rootNodeName, List<TileInfo> infos)
        {
            // Trimming changes the entries in place before they are serialized.
            FilterLeafInfoByMaxLevel(infos);
            TileInfoWriter.WriteJsonIndex(destDir, rootNodeName, infos);
        }

        /// <summary>
        /// 若设置了MaxLevel，则要把叶子节点过滤掉，让它不要保存subs的信息
        /// </summary>
        /// <param name="infos"></param>
        private static void FilterLeafInfoByMaxLevel(List<TileInfo> infos)
        {
            // With no limit set, every entry keeps its subs.
            if (OsgConvert.MaxLevel <= 0) return;
            for (int i = 0; i < infos.Count; i++)
            {
                var info = infos[i];
                // Only entries exactly at MaxLevel lose their subs. With MaxLevel 18, a level-18
                // entry no longer points to children, which are not converted.
                if (TopHelper.ExtractLevel(info.FileName) == OsgConvert.MaxLevel)
                {
                    info.ClearSubs();
                }
            }
        }

        #endregion
    }
}
