/*
 * Builds compressed JSON tile indexes for OSGB tile sets. CreateConfigFile scans each subdirectory
 * of the source's Data folder, follows a chain of parent files that each point to a single child,
 * turns those parents into OsgTileInfo entries and writes one tileset.json.xz with the projection.
 * The incremental path needs StartOneDirIndexTask first, then AppendInfo or AppendInfoFromOsgGroup
 * per group, then AdjustAndWriteJsonIndex, all sharing the writer's info list and child-bounds
 * table. In both paths a child's bounds come from the parent mesh that references it.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.IO;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Single-precision point; FromPoint3 narrows each double coordinate to float.
    /// </summary>
    struct Point3F
    {
        public float X;
        public float Y;
        public float Z;

        public Point3F(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3F FromPoint3(Point3 pt)
        {
            return new Point3F((float)pt.X, (float)pt.Y, (float)pt.Z);
        }
    }

    class OsgTileInfoBase
    {
        public readonly string FileName;
        /// <summary>
        /// Six floats, min X, Y, Z then max X, Y, Z; left writable because AdjustCenterRadius swaps
        /// in another entry's array.
        /// </summary>
        public float[] Bounds;
        public readonly int TriCount;

        public OsgTileInfoBase(string fileName, Box bounds, int triCount)
        {
            FileName = fileName;
            Bounds = ToBoundsFloat(bounds);
            TriCount = triCount;
        }

        static float[] ToBoundsFloat(Box bounds)
        {
            return new float[]
            {
                (float)bounds.Min.X, (float)bounds.Min.Y, (float)bounds.Min.Z,
                (float)bounds.Max.X, (float)bounds.Max.Y, (float)bounds.Max.Z
            };
        }
    }

    class OsgTileInfo : OsgTileInfoBase
    {
        /// <summary>
        /// Set by CreateInfoFromGroup to the number of meshes in the group, which can differ from
        /// the length of Subs.
        /// </summary>
        public int Count;
        public string[] Subs;
        public Point3F[] SubCenters;
        public float[] SubRadii;

        public OsgTileInfo(string fileName, Box bounds, int triCount) : base(fileName, bounds, triCount) { }

        public static void GetInfosFromGroup(OsgMeshGroup group, out string fileName, out Box bounds, out int triCount)
        {
            fileName = Path.GetFileNameWithoutExtension(group.Name);
            var meshes = group.Meshes;
            bounds = TopHelper.CalcMeshesBounds(meshes);
            triCount = group.GetTotalTriangleCount();
            return;
        }

        /// <summary>
        /// Builds an entry for a split tile with an empty Subs array and Count 0; SubCenters and
        /// SubRadii stay null.
        /// </summary>
        public static OsgTileInfo FormMesh(OsgMesh mesh, string name)
        {
            // 分割出来的 Tile 没有下级 Sub
            var info = new OsgTileInfo(name, mesh.Bounds, mesh.Triangles.Length);

            info.Subs = new List<string>().ToArray();
            info.Count = info.Subs.Length;

            return info;
        }

        public static List<string> ToNames(List<OsgTileInfo> infos)
        {
            List<string> names = new List<string>();
            foreach (var info in infos)
            {
                names.Add(info.FileName);
            }
            return names;
        }

        // 把数据区域标识全部清除, 但区域范围保留
        public void ClearSubs()
        {
            Subs = new List<string>().ToArray();
            SubCenters = null;
            SubRadii = null;
            Count = 0;
        }
    }

    class OsgTileInfoGroup
    {
        public string Root;
        public OsgTileInfo[] Infos;
    }

    class OsgTileLayerConfig
    {
        public OsgTileInfoGroup[] Groups;
        public bool IsUseTop;
        public OsgProjection Projection;    // 坐标投影
        public readonly int Version = 2;
    }

    class OsgConfigWriter
    {
        #region 直接写当前一次的索引信息

        /// <summary>
        /// Both collections belong to the incremental path and are replaced by
        /// StartOneDirIndexTask; _hashCenterInfos maps a child file name without extension to the
        /// bounds of the mesh that references it.
        /// </summary>
        List<OsgTileInfo> _infos = new List<OsgTileInfo>();
        Hashtable<string, OsgTileInfoBase> _hashCenterInfos = new Hashtable<string, OsgTileInfoBase>();

        #endregion

        #region 从指定文件夹一次性创建并写入索引信息

        // 多组 tileset 配置文件
        static OsgTileInfo CreateInfoFromGroup(OsgMeshGroup group)
        {
            // Returns null for a null or empty group. Subs gathers the sub names of every mesh,
            // while Count is the mesh count: two meshes with three sub names each give Count 2 and
            // six Subs.
            OsgTileInfo info = null;
            if (group != null && group.Meshes.Count > 0)
            {
                OsgTileInfo.GetInfosFromGroup(group, out var fileName, out Box bounds, out int triCount);
                info = new OsgTileInfo(fileName, bounds, triCount);

                var infoItems = new List<string>();
                foreach (var mesh in group.Meshes)
                {
                    infoItems.AddRange(mesh.GetSubNamesWidthoutSuffix());
                }

                info.Count = group.Meshes.Count;
                info.Subs = infoItems.ToArray();
            }
            return info;
        }

        /// <summary>
        /// 所有 mesh 都没有 RangeList 的才判定为 叶子节点
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        static bool IsLeafNode(OsgMeshGroup group)
        {
            // Tests RangeList, not RangeDataList, on every mesh; a group with no meshes counts as
            // a leaf.
            foreach (var mesh in group.Meshes)
            {
                if (mesh.RangeList != null)
                    return false;
            }
            return true;
        }

        public void CreateConfigFile(string srcDir, string destDir, ILongTaskListener listener = null)
        {
            // Each directory under srcDir's Data folder becomes one group named after the
            // directory, whose root file is expected to be that name plus .osgb inside it.
            var subDirs = Directory.GetDirectories(StorageHelper.ToValidDir(srcDir) + "Data\\");
            if (subDirs == null) return;
            StorageHelper.CheckDir(ref destDir);
            OsgTileLayerConfig config = new OsgTileLayerConfig();
            List<OsgTileInfoGroup> infoGroups = new List<OsgTileInfoGroup>();

            var reader = new OsgMeshReader();

            int xrgCount = subDirs.Length;
            int xrgCurNo = 0;

            string title = "生成配置";

            // PagedTerrain_1_1
            for (int i = 0; i < subDirs.Length; i++)
            {
                xrgCurNo++;
                // One progress event per directory, numbered from 1 up to the directory count.
                listener?.OnProgress(this, new LongTaskEventArgs(title, xrgCount, xrgCurNo, "目录"));

                string path1 = subDirs[i];
                string name1 = StringHelper.ExtractFinalDirectoryNamePart(path1);
                var infoGroup = CreateOneGroup(path1, name1);

                infoGroups.Add(infoGroup);
            }

            var proj1 = OsgMetaInfo.ProjectionFromDir(srcDir);
            config.Projection = proj1;
            config.Groups = infoGroups.ToArray();
            WriteJsonConfig(config, destDir);
        }

        static string GetOsgFileName(string srcDir, string rootFileNameOnly)
        {
            // Paths from Directory.GetDirectories carry no trailing separator, so the backslash
            // added here is the only one between directory and name.
            return srcDir + "\\" + rootFileNameOnly + ".osgb";
        }

        private OsgTileInfoGroup CreateOneGroup(string srcDir, string rootFileNameOnly)
        {
            // 分组：上级 Tile，下级 Tile（可能只有一个文件）
            OsgTileInfoGroup infoGroup = new OsgTileInfoGroup();
            infoGroup.Root = rootFileNameOnly;

            // 只处理最多 3 层父节点
            List<OsgMeshGroup> fatherGroups = new List<OsgMeshGroup>();

            OsgMeshGroup fatherGroup = null;
            List<OsgMesh> meshes = new List<OsgMesh>();

            // Follows parent links from the root: a file joins fatherGroups only if it reads, has
            // exactly one splittable mesh, and that mesh names exactly one child in RangeDataList.
            // The child's name then becomes the next file to read. For a chain A → B → C → D of
            // such files, fatherGroups ends as A, B, C and D is never read; a file that fails a
            // check is not added.
            while (true)
            {
                fatherGroup = OsgMeshReader.Read(GetOsgFileName(srcDir, rootFileNameOnly));
                if (fatherGroup == null)
                    break;
                meshes = fatherGroup.GetSplitableMeshes();

                // 只有一个 顶级 pagelod 且 RangeDataList 只有一个文件名的才会看成父节点文件
                // 父节点文件 包含 对应的 子文件节点

                if (meshes.Count != 1)
                    break;

                var mesh0 = meshes[0];
                if (mesh0.RangeDataList == null || mesh0.RangeDataList.Length != 1)
                    break;

                fatherGroups.Add(fatherGroup);
                rootFileNameOnly = Path.GetFileNameWithoutExtension(mesh0.RangeDataList[0]);

                if (fatherGroups.Count >= 3)
                {
                    // 最大层树支持 3
                    break;
                }
            }

            List<OsgTileInfo> infoItems = new List<OsgTileInfo>();
            // Keyed by child name, so in the A → B → C chain B and C get entries holding the
            // bounds of A's and B's meshes, A gets none, and D gets one that no info uses.
            Hashtable<string, OsgTileInfoBase> hashCenterInfos = new Hashtable<string, OsgTileInfoBase>();
            for (int i = 0; i < fatherGroups.Count; i++)
            {
                var group = fatherGroups[i];
                var info = CreateInfoFromGroup(group);
                if (info != null)
                {
                    infoItems.Add(info);
                    AppendItemCenterInfo(hashCenterInfos, group);
                }
            }

            // Afterwards B and C carry the bounds of their parents' referencing meshes, while A
            // keeps the bounds computed from its own meshes.
            AdjustCenterRadius(hashCenterInfos, infoItems);

            infoGroup.Infos = infoItems.ToArray();
            return infoGroup;
        }

        /// <summary>
        /// 读取 list 中 所有 meshes 的 文件，作为返回结果
        /// </summary>
        /// <param name="fatherGroups"></param>
        /// <returns></returns>
        private static List<OsgMeshGroup> ReadLevelGroupsRecursive(string srcDir, List<OsgMeshGroup> fatherGroups, int curLevel, int maxLevel)
        {
            // For each father group, adds its readable children and, while curLevel is below
            // maxLevel, their descendants too; with curLevel 1 and maxLevel 2 the result holds
            // children followed by grandchildren for each father.
            var groups = new List<OsgMeshGroup>();
            foreach (var group in fatherGroups)
            {
                var subGroups = ReadSubGroups(srcDir, group);
                groups.AddRange(subGroups);

                if (curLevel < maxLevel)
                {
                    // 递归
                    groups.AddRange(ReadLevelGroupsRecursive(srcDir, subGroups, curLevel + 1, maxLevel));
                }
            }
            return groups;
        }

        /// <summary>
        /// Child files are looked up in srcDir by bare name, whatever directory RangeDataList
        /// gives; unreadable children are skipped.
        /// </summary>
        private static List<OsgMeshGroup> ReadSubGroups(string srcDir, OsgMeshGroup fatherGroup)
        {
            // 读取所有文件
            // 只有一个 pagedlod 需要特殊处理，不需要考虑批量，直接读取引用
            List<OsgMeshGroup> groups = new List<OsgMeshGroup>();

            foreach (var mesh in fatherGroup.Meshes)
            {
                if (mesh.RangeDataList != null)
                {
                    foreach (string subFile in mesh.RangeDataList)
                    {
                        string subFileNameOnly = Path.GetFileNameWithoutExtension(subFile);
                        var group = OsgMeshReader.Read(GetOsgFileName(srcDir, subFileNameOnly));
                        if (group != null)
                        {
                            groups.Add(group);
                        }
                    }
                }
            }
            return groups;
        }

        #endregion

        #region OSGB 生成 Json 索引文件并写入文件

        static string GetConfigFileName(string destDir)
        {
            // Appended with no separator, so destDir has to end with one.
            return destDir + "tileset.json.xz";
        }
        /// <summary>
        /// Property names are camel-cased, and the JSON is encoded as UTF-8 and compressed before
        /// being written to tileset.json.xz in destDir.
        /// </summary>
        public static void WriteJsonConfig(OsgTileLayerConfig config, string destDir)
        {
            // 改驼峰形式
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new CamelCasePropertyNamesContractResolver();

            var jsonStr = JsonConvert.SerializeObject(config, setting);
            var bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
            bytes = StorageHelper.Compress(bytes);

            StorageHelper.WriteFileData(GetConfigFileName(destDir), bytes);
        }
        #endregion

        #region 将对象写入到指定文件夹
        /// <summary>
        /// Must run before the append calls for each directory, since AdjustAndWriteJsonIndex works
        /// on whatever the two collections hold.
        /// </summary>
        public void StartOneDirIndexTask()
        {
            // 一级目录指向的所有底层目录需要合并 index 文件

            _infos = new List<OsgTileInfo>();
            _hashCenterInfos = new Hashtable<string, OsgTileInfoBase>();
        }

        /// <summary>
        /// Adds the entry as given without recording any child bounds; null is ignored.
        /// </summary>
        public void AppendInfo(OsgTileInfo info)
        {
            if (info != null)
            {
                _infos.Add(info);
            }
        }

        public void AppendInfoFromOsgGroup(OsgMeshGroup group)
        {
            // Leaf groups, as judged by IsLeafNode, add nothing; for the rest CreateInfoFromGroup
            // cannot return null because the group has meshes.
            if (group == null || group.Meshes.Count <= 0 || IsLeafNode(group))
                return;

            var info = CreateInfoFromGroup(group);

            _infos.Add(info);

            // Each child named by the group's meshes is recorded with its parent mesh's bounds,
            // for AdjustAndWriteJsonIndex to apply later.
            AppendItemCenterInfo(_hashCenterInfos, group);
        }

        private void AppendItemCenterInfo(Hashtable<string, OsgTileInfoBase> hashCenterInfos, OsgMeshGroup group)
        {
            foreach (var mesh in group.Meshes)
            {
                if (mesh.RangeList != null)
                {
                    foreach (var refName in mesh.RangeDataList)
                    {
                        // 一些 Xrefs 对应的文件能读到应该是的删除失败了，所以更应该以 RangeDataList 为主
                        // 之前错误的按照 Xrefs 的情况查找中心点结果就混乱了

                        string fileNameWithoutExt = Path.GetFileNameWithoutExtension(refName);

                        // A child referenced more than once keeps the bounds of the last mesh
                        // seen; the bounds and triangle count stored are those of the referencing
                        // mesh, not of the child file.
                        hashCenterInfos[fileNameWithoutExt] = 
                            new OsgTileInfoBase(fileNameWithoutExt, mesh.Bounds, mesh.Triangles.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 由于分割块可能被删除，导致 子节点索引区域出问题，需要调整
        /// </summary>
        /// <param name="infoItems"></param>
        private void AdjustCenterRadius(Hashtable<string, OsgTileInfoBase> hashCenterInfos, List<OsgTileInfo> infoItems)
        {
            // Only Bounds changes, whatever the method name says; the array is shared with the
            // table entry by reference. Entries whose name finds no table entry keep their own
            // bounds.
            for (int i = 0; i < infoItems.Count; i++)
            {
                var infoItem = infoItems[i];
                var centerInfo = hashCenterInfos[infoItem.FileName];
                if (centerInfo != null)
                {
                    infoItem.Bounds = centerInfo.Bounds;
                }
            }
        }

        #endregion

        /// <summary>
        /// Bounds are adjusted before the list is filtered and written, so the file holds the
        /// replaced values.
        /// </summary>
        public void AdjustAndWriteJsonIndex(string destDir, string rootNodeName)
        {
            AdjustCenterRadius(_hashCenterInfos, _infos);
            WriteJsonIndex(destDir, rootNodeName, _infos);
        }

        public static void WriteJsonIndex(string destDir, string rootNodeName, List<OsgTileInfo> infos)
        {
            // If destDir does not exist, nothing is written and no error is raised.
            destDir = StorageHelper.ToValidDir(destDir);

            if (!Directory.Exists(destDir))
                return;

            // Clears subs on the entries in place, so the caller's objects are changed too.
            FilterLeafInfoByMaxLevel(infos);

            // 写的名称带上目录，确保  文件名字唯一
            string indexFileName = destDir + rootNodeName + "_index.json.xz";

            // 改成驼峰形式
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new CamelCasePropertyNamesContractResolver();

            string str = JsonConvert.SerializeObject(infos, setting);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            bytes = StorageHelper.Compress(bytes);
            StorageHelper.WriteFileData(indexFileName, bytes);
        }

        // 达到最大层级的节点清除下级 Sub
        static void FilterLeafInfoByMaxLevel(List<OsgTileInfo> infos)
        {
            // A MaxLevel of zero or less turns the filter off.
            if (OsgConvert.MaxLevel <= 0)
                return;

            for (int i = 0; i < infos.Count; i++)
            {
                var info = infos[i];
                // Only entries exactly at MaxLevel lose their subs; an entry whose level number is
                // above MaxLevel keeps them.
                if (TopHelper.ExtractLevel(info.FileName) == OsgConvert.MaxLevel)
                {
                    info.ClearSubs();
                }
            }
        }
    }
}
