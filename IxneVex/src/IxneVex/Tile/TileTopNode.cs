/*
 * A quadtree node that holds the tile meshes falling inside its range and produces the index entry
 * for itself. Its bounds are either supplied for the root or computed once from the range and
 * meshes, then cached. The index entry combines those bounds, this node's triangle total and the
 * names of its children.
 */
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Tile;
using Ralrarix.ExtData.Osg;

namespace IxneVex.Tile
{
    /// <summary>
    /// 顶部节点：四叉树结点，挂接落在其范围内的瓦片模型
    /// </summary>
    public class TileTopNode : TileNode
    {
        public List<RefTileMesh> Meshes = new List<RefTileMesh>();
        /// <summary>
        /// Null until it is set for the root or first requested; after that GetBounds returns the
        /// cached value even if Meshes changes.
        /// </summary>
        private Box _bounds;

        public TileTopNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
            : base(groupId, range, level, xIndex, zIndex)
        {
        }

        public override TileNode NewNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
        {
            // Returning the derived type means nodes created through this factory are also
            // TileTopNodes.
            return new TileTopNode(groupId, range, level, xIndex, zIndex);
        }

        public int GetTotalTriangleCount()
        {
            int total = 0;
            for (int i = 0; i < Meshes.Count; i++)
            {
                // Only meshes attached to this node are counted, not those of its sub nodes.
                total += Meshes[i].TriCount;
            }
            return total;
        }

        /// <summary>
        /// Only the root accepts supplied bounds; other levels compute theirs lazily from range and
        /// meshes.
        /// </summary>
        public void SetAsRootBounds(Box bounds)
        {
            if (Level == 0)
            {
                _bounds = bounds;
            }
        }

        public Box GetBounds()
        {
            if (null == _bounds)
            {
                _bounds = TopHelper.CalcBoundsFromRange(Range, Meshes);
            }
            return _bounds;
        }

        /// <summary>
        /// 结点的索引信息，Subs 为子结点名称
        /// </summary>
        public TileInfo CreateInfoFromNode()
        {
            List<string> names = new List<string>();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                names.Add(SubNodes[i].Name);
            }
            // Count always equals the number of subs, set after the array is built.
            TileInfo info = new TileInfo(Name, GetBounds(), GetTotalTriangleCount())
            {
                Subs = names.ToArray()
            };
            info.Count = info.Subs.Length;
            return info;
        }
    }
}
