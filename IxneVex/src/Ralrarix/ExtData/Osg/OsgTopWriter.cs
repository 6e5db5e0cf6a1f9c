/*
 * Writes the finished top pyramid. Every node of a root tree goes into its own xz file under
 * destDir\top, and an index of node infos is written per root. A config then lists each root's
 * info as a separate group. Leaf nodes holding LeafMeshes also get relative references back to the
 * source tiles they cover.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;
// ReSharper disable ForCanBeConvertedToForeach

namespace Ralrarix.ExtData.Osg
{
    class OsgTopWriter
    {
        const string RootName = "top";

        private static void PrepareLeafNodeSubsInfo(TileInfo info, List<RefTileMesh> meshes)
        {
            List<string> subs = new List<string>();
            var centers = new List<Vector3>();
            var radii = new List<float>();
            for (int i = 0; i < meshes.Count; i++)
            {
                var mesh = meshes[i];
                centers.Add(mesh.Center.ToVector3());
                radii.Add((float)mesh.Radius);
                // Paths are relative to the top directory, e.g. file B.osgb from root node A gives
                // ../A/B.osgb.
                string path = "../" + mesh._RootNodeName + "/" + mesh._FileNameOnly;
                subs.Add(path);
            }
            // The three arrays share index order, one entry per mesh, and Count equals their
            // length.
            info.Subs = subs.ToArray();
            info.SubCenters = centers.ToArray();
            info.SubRadii = radii.ToArray();
            info.Count = info.Subs.Length;
        }
        private static string GetSubMeshDir(string destDir, string rootFileNameOnly)
        {
            return (destDir) + "\\" + rootFileNameOnly;
        }

        public static void WriteTopConfig(string destDir, List<TileInfo> rootInfos, TileProjection projection)
        {
            var rootName = RootName;

            StorageHelper.CreateDir(GetSubMeshDir(destDir, rootName));
            var groups = new List<TileInfoGroup>();
            for (int i = 0; i < rootInfos.Count; i++)
            {
                var info = rootInfos[i];
                // Each root info becomes its own group with a single entry, and every group is
                // rooted at the top directory.
                var groupInfo = new TileInfoGroup();
                groupInfo.Root = rootName;
                groupInfo.Infos = new List<TileInfo>{info}.ToArray();
                groups.Add(groupInfo);
            }
            var topConfig = new TileLayerConfig
            {
                IsUseTop = true,
                Projection = projection,
                Groups = groups.ToArray()
            };
            TileInfoWriter.WriteJsonConfig(topConfig, destDir, "");

        }

        // 将一个分类下的文件写入文件系统，同时创建顶级模型，返回根节点信息
        public static TileInfo WriteOneRootNode(string destRootDir, OsgTopNode rootNode, ILongTaskListener listener, string taskName)
        {
            destRootDir = destRootDir.ToValidDir();
            var resultInfos = new List<TileInfo>();
            string destDataDir = GetSubMeshDir(destRootDir, RootName);
            StorageHelper.CreateDir(destDataDir);
            // Nodes are written parent first, then children in SubNodes order, so resultInfos
            // starts with the root.
            WriteResultRecursive(destDataDir, rootNode, resultInfos, listener, taskName);
            TileLayerConfigWriter.WriteJsonIndex(destDataDir, rootNode.Name, resultInfos);

            // A fresh info is created from the root for the caller's config rather than reusing
            // the first entry of resultInfos.
            return rootNode.CreateInfoFromNode();
        }

        private static void WriteResultRecursive(string destDataDir, OsgTopNode node,
            List<TileInfo> resultInfos, ILongTaskListener listener, string taskName)
        {
            WriteNodeToXzFile(destDataDir, node, resultInfos, listener, taskName);
            for (int i = 0; i < node.SubNodes.Count; i++)
            {
                WriteResultRecursive(destDataDir, node.SubNodes[i] as OsgTopNode, resultInfos, listener, taskName);
            }
        }



        // 将数据写入一个XZ文件， 输出数据写入 resultInfos
        private static void WriteNodeToXzFile(string destDataDir, OsgTopNode node,
            List<TileInfo> resultInfos, ILongTaskListener listener, string taskName)
        {
            StorageHelper.CreateDir(destDataDir);

            var nodeInfo = node.CreateInfoFromNode();
            // The info is recorded before the node's mesh file is written.
            resultInfos.Add(nodeInfo);
            var subGroup = new TileMeshGroup();
            subGroup.Name = node.Name;
            subGroup.Meshes.AddRange(RefMesh<TileMesh>.ToMeshes(new List<RefMesh<TileMesh>>(node.Meshes)));


            if (listener != null)
            {
                listener.OnProgress(null, new LongTaskEventArgs(taskName, 0, 0, "输出:" + node.Name));
            }
            // Level0 与 Level5 写压缩纹理
            var writer = new TileMeshXzFileWriter(node.Level == 0 || node.Level == 5,true);
            writer.WriteMeshGroup(destDataDir, subGroup);

            // 生成叶结点索引
            if (node.SubNodes.Count <= 0 && node.LeafMeshes.Count > 0)
            {
                PrepareLeafNodeSubsInfo(nodeInfo, node.LeafMeshes);
                return;
            }
        }




    }

}
