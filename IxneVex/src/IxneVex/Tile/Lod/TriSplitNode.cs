/*
 * A tree node that carries the indices of the triangles assigned to it, which TileMeshSplit uses
 * to decide what each sub-mesh holds.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Tile;

namespace IxneVex.Tile.Lod
{
    /// <summary>
    /// 夹带三角形索引
    /// </summary>
    class TriSplitNode : TileNode
    {
        public List<int> TriNos = new List<int>();
        public TriSplitNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
            : base(groupId, range, level, xIndex, zIndex)
        {
        }
        /// <summary>
        /// Returns a TriSplitNode, so the cast of child nodes in TileMeshSplit holds.
        /// </summary>
        public override TileNode NewNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
        {
            return new TriSplitNode(groupId, range, level, xIndex, zIndex);
        }
    }
}
