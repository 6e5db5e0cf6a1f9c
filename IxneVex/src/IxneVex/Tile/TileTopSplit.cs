/*
 * Spreads a list of referenced tile meshes over a tree of square ranges built by TileNode.Split.
 * After each split, a parent's meshes move down to the child whose range holds the mesh center in
 * X-Z, and the mesh count both stops splitting and judges empty nodes. The returned list is a copy
 * of the nodes TileNode.Split gives back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;

namespace IxneVex.Tile
{
    /// <summary>
    /// 将Mesh信息切分到TopNode中
    /// </summary>
    class TileTopSplit
    {
        public static List<TileTopNode> Split(List<RefTileMesh> meshes, int maxDownLevel)
        {
            var rootRange = BoundsHelper.CalcSquareRange(meshes);
            var root = new TileTopNode(0, rootRange, 0, 0, 0);
            root.Meshes = meshes;
            var nodes = TileNode.Split<TileTopNode>(root,
                maxDownLevel,
                delegate(TileTopNode node)
                    {
                        return node.Meshes.Count <= 1;  // 该节点只存在一个或零个Mesh信息，则停止切分当前节点
                    },
                delegate (TileTopNode node)
                    {
                        OnAfterSplitSubs(node);
                    },
                delegate(TileTopNode node)
                    {
                        return (node.Meshes.Count <= 0);
                    });
            return new List<TileTopNode>(nodes);
        }

        /// <summary>
        /// 每个子节点的父节点存储的Mesh信息切分到子节点
        /// </summary>
        static void OnAfterSplitSubs(TileTopNode node)
        {
            var meshes = node.Meshes;
            for (int i = 0; i < meshes.Count; ++i)
            {
                var mesh = meshes[i];
                var pos = new Point(mesh.Center.X, mesh.Center.Z);
                for (int j = 0; j < node.SubNodes.Count; ++j)
                {
                    var subNode = (TileTopNode)node.SubNodes[j];
                    var range = subNode.Range;
                    // Rect.Contains counts edges, so a center on a shared border matches more than
                    // one child; the break keeps the mesh in the first one only.
                    if (range.Contains(pos))
                    {
                        subNode.Meshes.Add(mesh);
                        break;
                    }
                }
            }
        }
    }
}
