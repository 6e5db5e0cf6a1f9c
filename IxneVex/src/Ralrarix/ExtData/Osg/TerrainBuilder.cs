/*
 * Builds a terrain index tree from a square raster grid. CreateTopTree meshes the whole grid for
 * the root. SplitTreeRecursive then halves the grid size at each level, cuts a sub-grid over each
 * child node's range and meshes it. It recurses until maxLevel is reached or a sub-grid yields no
 * triangles. Each grid passed into SplitTreeRecursive is disposed either by that call or by the
 * recursion below it, and children left without meshes are dropped.
 */
using System.Collections.Generic;

using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Terrain;
using Ralrarix.ToolLib.Terrain.Roam;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 在OsgContentTreeBuilder里面使用，用来建立纹理及地形索引树
    /// </summary>
    class TerrainBuilder
    {
        public static TopNode CreateTopTree(uint groupId, SqaureRasterGrid rasterGrid,
            List<TopMesh> overlapMeshes, List<TopMesh> containedMeshes,
            ILongTaskListener listener, string taskName, uint maxDownLevel)
        {
            TopNode root = new TopNode(groupId, rasterGrid.WorldRange, 0, 0, 0); //初始化根部节点
            if (listener != null)
            {
                listener.OnProgress(null, new LongTaskEventArgs(taskName, 0, 0, "根部节点 " + root.Name));
            }
            // If the adaptive triangulation yields no triangles, the root falls back to a regular
            // grid triangulation with smoothing on. If that is also empty, no tree is built below
            // the root.
            OsgMesh mesh = rasterGrid.ToMesh(new RoamGridToTriangle(8, 20), true, 256);
            if (mesh.Triangles.Length == 0)
            {
                root.IsSmoothed = true;
                mesh = rasterGrid.ToMesh(new GridToTriangle(2), root.IsSmoothed, 64);
            }
            if (mesh.Triangles.Length != 0)
            {
                root.Meshes.Add(TopMesh.FromMesh(mesh));

                SplitTreeRecursive(root, rasterGrid, maxDownLevel,
                    overlapMeshes, listener, taskName);

                TopNode.GroupLeafMesh(root, containedMeshes, listener, taskName);  //合并叶子三角形数组
            }

            // The root bounds come from overlapMeshes on every path, including when the root got
            // no mesh.
            Box levelBounds = TopHelper.CalcMeshesBounds(overlapMeshes);
            root.SetAsRootBounds(levelBounds);

            return root;
        }

        private static void SplitTreeRecursive(TopNode node, SqaureRasterGrid fatherRasterGrid,
            uint maxLevel, List<TopMesh> srcAllMeshes,
            ILongTaskListener listener, string taskName)
        {
            if (node.Level >= maxLevel)
            {
                // This call owns the grid, so it must also be released on this stop path.
                fatherRasterGrid.Dispose();
                return;
            }

            uint splitSize = 2;
            // Each level halves the grid size: 512 at the parent gives 256 for every child grid.
            uint gridSize = (fatherRasterGrid.GridSize / splitSize);
            float maxError;
            int minTileSize;
            // The top level uses larger tiles and allows more error (64, 20) than deeper levels
            // (32, 10).
            if (node.Level <= 0)
            {
                minTileSize = 64;
                maxError = 20;
            }
            else
            {
                minTileSize = 32;
                maxError = 10;
            }
            node.CreateSubNodesAndAttachMeshes(srcAllMeshes);

            //光栅化分割，分割的同时收缩边框
            List<SqaureRasterGrid> subrasterGrids = new List<SqaureRasterGrid>();
            for (int i = 0; i < node.SubNodes.Count; i++)
            {
                TopNode subnode = node.SubNodes[i];
                SqaureRasterGrid subGrid = fatherRasterGrid.GetSubGridsByWorldRange(gridSize,
                    subnode.RangeWithContainedMesh);
                subrasterGrids.Add(subGrid);
            }
            // All sub-grids are cut first, in a separate loop, because the parent grid is released
            // here before any child is processed.
            fatherRasterGrid.Dispose();


            //分别处理每块光栅格网
            for (int i = 0; i < node.SubNodes.Count; i++)
            {
                TopNode subnode = node.SubNodes[i];
                SqaureRasterGrid subgrid = subrasterGrids[i];
                // Only levels below 3 are meshed smoothed.
                subnode.IsSmoothed = (subnode.Level < 3);     // 光滑度根据层级自动确定
                OsgMesh mesh = subgrid.ToMesh(new RoamGridToTriangle(minTileSize, maxError),
                    subnode.IsSmoothed, 256);
                if (listener != null)
                {
                    listener.OnProgress(null, new LongTaskEventArgs(taskName, 0, 0, "索引树 " + node.Name));
                }
                if (mesh != null && mesh.Triangles.Length != 0)
                {
                    subnode.Meshes.Add(TopMesh.FromMesh(mesh));
                    SplitTreeRecursive(subnode, subgrid, maxLevel,
                        srcAllMeshes, listener, taskName);
                }
                else
                {
                    // A child without triangles ends here, so its grid is released instead of
                    // being handed to the recursion.
                    subgrid.Dispose();
                }
            }
            List<TopNode> subNodes = new List<TopNode>();
            for (int i = 0; i < node.SubNodes.Count; i++)
            {
                TopNode subnode = node.SubNodes[i];
                if (subnode.Meshes.Count > 0)
                {
                    subNodes.Add(subnode);
                }
            }
            // Children that received no mesh are pruned, so the tree keeps only nodes with
            // geometry.
            node.SubNodes = subNodes;
        }
    }
}
