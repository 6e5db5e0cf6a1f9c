/*
 * Writes built top trees to disk and produces the tile descriptions that reference them.
 * WriteOneRootNode writes every node of one tree, parent before children, into a single top folder
 * under the destination. It collects one OsgTileInfo per node for that tree's JSON index and
 * returns the root's info. WriteTopConfig runs after all trees are written and places each
 * returned root info in its own group rooted at top, together with the projection, in the layer
 * config. Leaves that still hold LeafMeshes point their sub entries at source tile files instead
 * of child nodes.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using System;
using System.Collections.Generic;

namespace Ralrarix.ExtData.Osg
{
    class TopWriter
    {
        #region NewVer

        private const string RootName = "top";

        private static List<string> GetSubNodeNames(List<TopNode> nodes)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < nodes.Count; i++)
            {
                names.Add(nodes[i].Name);
            }
            return names;
        }

        private static OsgTileInfo PrepareInfoFromNode(TopNode node)
        {
            // Subs lists the child node names and Count mirrors their number. A node without
            // children gets an empty list unless PrepareLeafNodeSubsInfo replaces it.
            OsgTileInfo info = new OsgTileInfo(node.Name, node.GetBounds(), node.GetTotalTriangleCount())
            {
                Subs = GetSubNodeNames(node.SubNodes).ToArray()
            };
            info.Count = info.Subs.Length;
            return info;
        }

        private static void PrepareLeafNodeSubsInfo(OsgTileInfo info, List<TopMesh> meshes)
        {
            List<String> subs = new List<string>();
            List<Point3F> centers = new List<Point3F>();
            List<float> radii = new List<float>();
            for (int i = 0; i < meshes.Count; i++)
            {
                TopMesh msh = meshes[i];
                centers.Add(Point3F.FromPoint3(msh.Center));
                radii.Add((float)msh.Radius);
                // Each entry climbs one folder out of the top folder into the mesh's root node
                // folder. For example, root node name R and file f.osgb give ../R/f.osgb. The
                // mesh's centre and radius sit at the same position in the parallel arrays.
                string sonFileName = "../" + msh._RootNodeName + "/" + msh._FileNameOnly;
                subs.Add(sonFileName);
            }

            info.Subs = subs.ToArray();
            info.SubCenters = centers.ToArray();
            info.SubRadii = radii.ToArray();
            info.Count = info.Subs.Length;
        }

        private static String GetSubMeshDir(string destDir, string rootFileNameOnly)
        {
            return destDir + @"\" + rootFileNameOnly;
        }

        public static void WriteTopConfig(string destDir, List<OsgTileInfo> rootInfos, OsgProjection projection)
        {
            string rootName = RootName;
            // Every group gets the same root name, so all root infos refer to this one shared
            // folder.
            StorageHelper.CreateDir(GetSubMeshDir(destDir, rootName));
            List<OsgTileInfoGroup> groups = new List<OsgTileInfoGroup>();
            for (int i = 0; i < rootInfos.Count; i++)
            {
                OsgTileInfo info = rootInfos[i];
                OsgTileInfoGroup group = new OsgTileInfoGroup();
                group.Root = rootName;
                // One group is created per written root, so three roots give three groups of one
                // info each.
                group.Infos = new List<OsgTileInfo> { info }.ToArray();
                groups.Add(group);
            }
            OsgTileLayerConfig config = new OsgTileLayerConfig
            {
                IsUseTop = true,
                Projection = projection,
                Groups = groups.ToArray()
            };
            OsgConfigWriter.WriteJsonConfig(config, destDir);
        }

        public static OsgTileInfo WriteOneRootNode(string destRootDir, TopNode rootNode, ILongTaskListener listener,
            String taskName)
        {
            destRootDir = StorageHelper.ToValidDir(destRootDir);
            List<OsgTileInfo> resultInfos = new List<OsgTileInfo>();
            string subMeshDir = GetSubMeshDir(destRootDir, RootName);//原名
            StorageHelper.CreateDir(subMeshDir);
            WriteResultRecursive(subMeshDir, rootNode, resultInfos, listener, taskName);
            // Infos are in depth-first pre-order, matching the recursion, and the index is named
            // after the root node.
            OsgConfigWriter.WriteJsonIndex(subMeshDir, rootNode.Name, resultInfos);
            // The returned info is prepared again from the root, so it is a separate object from
            // the root entry in the index list.
            return PrepareInfoFromNode(rootNode);
        }

        //输出
        private static void WriteResultRecursive(string destDataDir, TopNode node,
            List<OsgTileInfo> resultInfos, ILongTaskListener listener, String taskName)
        {
            WriteNodeToXzFile(destDataDir, node, resultInfos, listener, taskName);

            for (int i = 0; i < node.SubNodes.Count; i++)
            {
                WriteResultRecursive(destDataDir, node.SubNodes[i], resultInfos, listener, taskName);
            }
        }

        private static void WriteNodeToXzFile(string destDataDir, TopNode node,
            List<OsgTileInfo> resultInfos, ILongTaskListener listener, String taskName)
        {
            StorageHelper.CreateDir(destDataDir);
            OsgTileInfo info = PrepareInfoFromNode(node);
            resultInfos.Add(info);

            OsgMeshGroup group = new OsgMeshGroup()
            {
                Name = node.Name
            };
            group.Meshes.AddRange(TopMesh.ToMeshes(node.Meshes));

            if (listener != null)
            {
                listener.OnProgress(null, new LongTaskEventArgs(taskName, 0, 0, "输出:" + node.Name));
            }

            // The final flag is true only for nodes at level 0 or 5.
            OsgConvert.WriteOneTopMeshGroupToXzFile(group, destDataDir, node.Level == 0 || node.Level == 5);

            // Only childless nodes that still have leaf meshes get their Subs replaced. The info
            // was already added to resultInfos, so the change also reaches the index.
            if ((node.SubNodes.Count == 0) && node.LeafMeshes.Count > 0)
            {
                PrepareLeafNodeSubsInfo(info, node.LeafMeshes);
            }
        }
        #endregion

    }
}
