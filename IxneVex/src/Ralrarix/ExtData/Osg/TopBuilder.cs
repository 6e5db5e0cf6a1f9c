/*
 * Builds a merged top level over the tile folders found under a source directory's Data folder and
 * writes it to a destination directory. BuildTop runs one pass. TopFile gathers the root meshes,
 * and they are split into groups whose split level grows with the mesh total. Each group is then
 * rasterized, turned into a TopNode tree and written by TopWriter, which returns one OsgTileInfo
 * per group. Those infos collect in one list, and the config that names all roots is written only
 * after every group has run, so it has to come last.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using System;
using System.Collections.Generic;

namespace Ralrarix.ExtData.Osg
{
    class TopBuilder
    {
        public const int DefaultTopRootLevel = 15;
        private readonly ILongTaskListener _listener;

        public TopBuilder(ILongTaskListener listener)
        {
            _listener = listener;
        }

        public void BuildTop(string srcDir, string destDir)
        {
            SplitAndCreateTopTree(srcDir, destDir);
        }

        /// <summary>
        /// Picks the split level from the number of root meshes. For example, 3000 meshes is not
        /// below 2048 but is below 8192, so level 1 is passed to TopSplit.Split.
        /// </summary>
        private List<TopNode> GroupRootMeshes(List<TopMesh> meshes)
        {
            int sourceCount = meshes.Count;
            int level;
            if (sourceCount < 8 * 256)
            {
                level = 0;
            }
            else if (sourceCount < 32 * 256)
            {
                level = 1;
            }
            else if (sourceCount < 128 * 256)
            {
                level = 2;
            }
            else
            {
                level = 3;
            }

            return TopSplit.Split(meshes, level);
        }

        /// <summary>
        /// More than 512 meshes gives a 4096 pixel size and a max down level of 4. Exactly 512
        /// still gets 2048 and 2.
        /// </summary>
        private void PrepareRasterParams(int srcMeshesCount, out uint pixelSize, out uint maxDownLevel)
        {
            if (srcMeshesCount>512)
            {
                pixelSize = 4096;
                maxDownLevel = 4;
            }
            else
            {
                pixelSize = 2048;
                maxDownLevel = 2;
            }
        }

        private void SplitAndCreateTopTree(string srcDir, string destDir)
        {
            srcDir = StorageHelper.ToValidDir(srcDir);
            // Root meshes are searched in the Data subfolder, so srcDir must be the folder that
            // contains it.
            List<TopMesh> srcMeshes = TopFile.FindRootMeshes(srcDir + "Data\\", _listener, DefaultTopRootLevel);
            List<OsgTileInfo> infos = new List<OsgTileInfo>();
            List<TopNode> meshGroups = GroupRootMeshes(srcMeshes);
            uint pixelSize;
            uint maxDownLevel;
            PrepareRasterParams(srcMeshes.Count, out pixelSize, out maxDownLevel);

            for (int i = 0; i < meshGroups.Count; i++)
            {
                // Every group receives the full source mesh list, not only its own meshes. This
                // lets rasterization and overlap selection take in neighbouring meshes that cross
                // the group's range.
                WriteOneMeshGroup(destDir, meshGroups.Count, i, srcMeshes, meshGroups[i],
                    infos, pixelSize, maxDownLevel);
            }
            OsgProjection projection = OsgMetaInfo.ProjectionFromDir(srcDir);
            TopWriter.WriteTopConfig(destDir, infos, projection);//合并的顶层

        }

        private void WriteOneMeshGroup(string destDir, int total, int groupId, List<TopMesh> allSrcRootMeshes,
            TopNode rootMeshGroup, List<OsgTileInfo> rootInfos, uint pixelSize, uint maxDownLevel)
        {
            try
            {
                // An exception thrown while rasterizing, building or writing this group is caught
                // here. The group then adds no info and the remaining groups still run. The task
                // name shows the group count and the one-based group number.
                string taskName = "建顶 " + total + ":" + (groupId + 1);
                //光栅化一个顶
                SqaureRasterGrid rasterGrid = MeshRaster.GenerateGrid(rootMeshGroup.Range,
                    allSrcRootMeshes, pixelSize, _listener, taskName);
                //范围内的mesh
                List<TopMesh> meshes = TopHelper.SelectOverlapMeshes(rootMeshGroup.Range, allSrcRootMeshes);
                //生成和子树
                TopNode rootNode = TerrainBuilder.CreateTopTree((uint)groupId, rasterGrid, meshes,
                    rootMeshGroup.Meshes, _listener, taskName, maxDownLevel);
                //输出
                OsgTileInfo info = TopWriter.WriteOneRootNode(destDir, rootNode, _listener, taskName);
                rootInfos.Add(info);
            }
            catch
            {
            }
        }
    }
}
