/*
 * Builds the top pyramid over a tileset. Root meshes are gathered from the source Data directory
 * and split into groups by count. Each group is then rasterized, turned into a node tree and
 * written out, and after that one config listing every group's root info is written. Raster size
 * and down-level depth are chosen once from the total root-mesh count and shared by all groups,
 * while the listener gets progress throughout.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;
// ReSharper disable ForCanBeConvertedToForeach

namespace Ralrarix.ExtData.Osg
{
    // 建立模型金字塔结构
    class OsgTopBuilder
    {
        /// <summary>
        /// Minimum tile level passed to FindRootMeshes; a single-child chain of files is cut at the
        /// first file whose level reaches it.
        /// </summary>
        public const int DefaultTopRootLevel = 15;
        ILongTaskListener _listener;
        /// <summary>
        /// Static, so every builder instance shares it; BuildTop clears it at the start of each
        /// run.
        /// </summary>
        public static LogHelper _LogHelper = new LogHelper();
        public OsgTopBuilder(ILongTaskListener listener)
        {
            this._listener = listener;
        }

        public void BuildTop(string srcDir, string destDir)
        {
            _LogHelper.Clear();
            SplitAndCreateTopTree(srcDir,destDir);
        }

        private List<TileTopNode> GroupRootMeshes(List<RefTileMesh> meshes)
        {
            int count = meshes.Count;

            int splitLevel;
            // Example: 5000 root meshes gives split level 1, 20000 gives 2 and 40000 gives 3.
            if (count < 2048)
            {
                splitLevel = 0;
            }
            else if (count < 8192)
            {
                splitLevel = 1;
            }
            else if (count < 32768)
            {
                splitLevel = 2;
            }
            else
            {
                splitLevel =3;
            }
            return TileTopSplit.Split(meshes, splitLevel);
        }

        private void PrepareRasterParams(int srcMeshesCount,out uint pixelSize, out uint maxDownLevel)
        {
            // Example: 513 meshes gives 4096 and 4, while exactly 512 falls through to 2048 and 2.
            if (srcMeshesCount > 512)
            {
                pixelSize = 4096;
                maxDownLevel = 4;
                return;
            }

            pixelSize = 2048;
            maxDownLevel = 2;

        }


        private void SplitAndCreateTopTree(string srcDir, string destDir)
        {
            srcDir = srcDir.ToValidDir();
            var rootMeshes = OsgTopFileHelper.FindRootMeshes(srcDir + @"Data\", _listener, DefaultTopRootLevel);

            var topInfos = new List<TileInfo>();
            var rootMeshesSplits = GroupRootMeshes(rootMeshes);

            uint pixelSize;
            uint maxDownLevel;
            PrepareRasterParams(rootMeshes.Count, out pixelSize, out maxDownLevel);

            int rootCount = rootMeshesSplits.Count;
            for (int i = 0; i < rootMeshesSplits.Count; i++)
            {
                // groupId is the list index, so topInfos ends in the same order as
                // rootMeshesSplits.
                WriteOneMeshGroup(destDir, rootCount, i, rootMeshes, rootMeshesSplits[i], topInfos, pixelSize, maxDownLevel);
            }
            
            TileProjection projection = TilesetMetaInfo.ProjectionFromDir(srcDir);
            // Written last, after every group has added its root info to topInfos.
            OsgTopWriter.WriteTopConfig(destDir, topInfos, projection);
        }

        // 创建一个 计算栅格，建立顶级的块，输出顶，
        private void WriteOneMeshGroup(string destDir,int total, int groupId,
            List<RefTileMesh> allSrcRootMeshes, TileTopNode rootMeshGroup, List<TileInfo> rootInfos, uint pixelSize, uint maxDownLevel)
        {
            // Name
            var nameMain = "建顶 " + total +":"+ (groupId+1);

            // 根部模型重心栅格
            var grids = MeshRaster.GenerateGrid(rootMeshGroup.Range, allSrcRootMeshes, pixelSize, _listener, nameMain);
            // Overlap is taken against all root meshes, not only this group's, so meshes crossing
            // the group edge are also passed to the tree.
            var overlapMeshes = TopHelper.SelectOverlapMeshes(rootMeshGroup.Range, allSrcRootMeshes);
            // The group's meshes are copied into a new list, so changes Create makes to that list
            // do not reach rootMeshGroup.Meshes.
            var rootNode = OsgTopTree.Create((uint)groupId, grids, overlapMeshes,
                new List<RefTileMesh>(rootMeshGroup.Meshes), _listener, nameMain, maxDownLevel);

            var rootInfo = OsgTopWriter.WriteOneRootNode(destDir, rootNode, _listener, nameMain);
            rootInfos.Add(rootInfo);
        }


    }


}
