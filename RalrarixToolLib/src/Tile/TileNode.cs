/*
 * Quadtree of rectangular tiles: each node covers Range and can split into four equal children one
 * level deeper, with grid indices doubled so that, from a level-0 root at indices 0, level L
 * addresses a 2^L by 2^L grid of the same group. Subclasses supply NewNode so children share the
 * concrete type. Split walks down from a root under caller callbacks, collects nodes where
 * splitting stops and then drops those the empty test rejects; CreateSubNodesRecursive instead
 * splits every node to a fixed absolute level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ralrarix.ToolLib.Tile
{
    public abstract class TileNode
    {
        public readonly Rect Range;

        public readonly uint GroupId;

        public readonly uint Level;

        public readonly uint XIndex;

        public readonly uint ZIndex;

        private string _name;

        public abstract TileNode NewNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex);

        public List<TileNode> SubNodes = new List<TileNode>();

        public TileNode(uint groupId, Rect range, uint level, uint xIndex, uint zIndex)
        {
            Range = range;
            GroupId = groupId;
            Level = level;
            XIndex = xIndex;
            ZIndex = zIndex;
        }

        /// <summary>/// format: groupId_level_xIndex_zIndex /// </summary>
        public string Name
        {
            get
            {
                // Computed once and cached; an override of GetName returning an empty string is
                // recomputed on each read.
                if (string.IsNullOrEmpty(_name))
                {
                    _name = GetName();
                }
                return _name;
            }
        }
        protected virtual string GetName()
        {
            return GroupId + "_" + Level + "_" + XIndex + "_" + ZIndex;
        }

        public void CreateSubNodesRecursive(uint maxLevel)
        {
            // maxLevel is compared with the node's absolute Level, not with depth below this node.
            if (Level >= maxLevel)
            {
                return;
            }
            CreateSubNodes();
            for (int i = 0; i < SubNodes.Count; i++)
            {
                SubNodes[i].CreateSubNodesRecursive(maxLevel);
            }
        }

        public void CreateSubNodes()
        {
            // Splitting is idempotent: a node that already has children keeps them, so repeated or
            // mixed calls never duplicate subnodes.
            if (SubNodes.Count > 0)
            {
                return;
            }
            uint maxCount = 2;
            uint newLevel = Level + 1;
            double newWidth = Range.Width / maxCount;
            double newHeight = Range.Height / maxCount;
            for (uint iz = 0; iz < maxCount; iz++)
            {
                for (uint ix = 0; ix < maxCount; ix++)
                {
                    // Children are added z-row by z-row; a level-1 node at x 1, z 0 yields level-2
                    // children (2,0), (3,0), (2,1), (3,1).
                    uint subXIndex = XIndex * maxCount + ix;
                    uint subZIndex = ZIndex * maxCount + iz;
                    // Offsets start from Left and Top, so z runs along the Rect's vertical axis.
                    Rect subR = new Rect(
                        Range.Left + newWidth * ix, Range.Top + newHeight * iz,
                        newWidth, newHeight);
                    TileNode node = NewNode(GroupId, subR, newLevel, subXIndex, subZIndex);
                    SubNodes.Add(node);
                }
            }
        }
        public void EnumNodesRecursive(List<TileNode> result)
        {
            // Pre-order: a node is appended before its descendants, into the caller's list.
            result.Add(this);
            if (SubNodes.Count > 0)
            {
                foreach (TileNode subNode in SubNodes)
                {
                    subNode.EnumNodesRecursive(result);
                }
            }
        }
        public List<TileNode> EnumLeafNode()
        {
            List<TileNode> allNodes = new List<TileNode>();
            EnumNodesRecursive(allNodes);
            List<TileNode> leafNodes = new List<TileNode>();
            foreach (TileNode node in allNodes)
            {
                if (node.SubNodes.Count <= 0)
                {
                    leafNodes.Add(node);
                }
            }
            return leafNodes;
        }
        public static List<T> Split<T>(T rootNode, int maxDownLevel, TileNode_IsStopSplit<T> isStopSplit, TileNode_OnAfterSplitSubs<T> onAfterSplitSubs, TileNode_IsEmpty<T> isEmptyNodeFunc = null) where T : TileNode
        {
            List<T> leaftNodes = new List<T>();
            SplitRecursive(0, rootNode, maxDownLevel, isStopSplit, onAfterSplitSubs, leaftNodes);
            leaftNodes = FilterEmptyNodes(leaftNodes, isEmptyNodeFunc);
            return leaftNodes;
        }

        private static void SplitRecursive<T>(int currentLevel, T node, int maxDownLevel, TileNode_IsStopSplit<T> isStopSplit, TileNode_OnAfterSplitSubs<T> onAfterSplitSubs, List<T> resultNodes) where T : TileNode
        {
            // currentLevel counts depth below the root passed to Split, so maxDownLevel is
            // relative; isStopSplit is checked before any split.
            if (currentLevel >= maxDownLevel || isStopSplit(node))
            {
                resultNodes.Add(node);
                return;
            }
            node.CreateSubNodes();
            // Called after the children exist and before any of them is visited.
            onAfterSplitSubs(node);
            for (int i = 0; i < node.SubNodes.Count; i++)
            {
                // NewNode must return instances of T, otherwise this cast throws
                // InvalidCastException.
                T subNode = (T)node.SubNodes[i];
                SplitRecursive(currentLevel + 1, subNode, maxDownLevel, isStopSplit, onAfterSplitSubs, resultNodes);
            }
        }
        private static List<T> FilterEmptyNodes<T>(List<T> nodes, TileNode_IsEmpty<T> isEmptyNodeFunc) where T : TileNode
        {
            List<T> result = new List<T>();
            for (int i = 0; i < nodes.Count; i++)
            {
                T node = nodes[i];
                // A null test keeps every collected node.
                if (null == isEmptyNodeFunc || !isEmptyNodeFunc(node))
                {
                    result.Add(node);
                }
            }
            return result;
        }
    }
}
