/*
 * TypedTree stores a complete binary tree of floats in one array of 2^levelCount slots, laid out
 * heap-style. The node at (level, levelPos) sits at index 2^level + levelPos, so the root is index
 * 1, the children of n are 2n and 2n+1, and index 0 is never addressed by level and position.
 * Create sizes the array and writes each slot's own index into it, and InitValue overwrites every
 * slot. The private helpers copy values between trees level by level to extract a subtree, keep
 * only the top levels, or write a smaller tree back under a node.
 */
using System;
using System.IO;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Terrain
{
    public class HeightConst
    {
        public const int Null = -32767;  
    }

    /// <summary>
    /// 满二叉树-2时
    /// </summary>
    public class TypedTree
    {
        private float[] _nodes;
        private int _levelCount;
        public TypedTree()
        {
            _nodes = null;
            _levelCount = 0;
        }

        /// <summary>
        /// Clears only when an array exists; a fresh tree is left as it is.
        /// </summary>
        private void Reset()
        {
            if (_nodes != null)
            {
                _nodes = null;
                _levelCount = 0;
            }
        }

        public float[] Nodes
        {
            get { return _nodes; }
        }

        public int LevelCount
        {
            get { return _levelCount; }
        }

        public int NodeCount
        {
            get
            {
                if (_nodes == null)
                    return 0;
                return _nodes.Length;
            }
        }

        public TypedTree(TypedTree treeSrc)
        {
            Reset();
            Create(treeSrc.LevelCount);

            float[] nodes = treeSrc.Nodes;
            // All 2^levelCount slots are copied, including slot 0.
            int nodeCount = (int)Math.Pow(2, _levelCount);
            for (int i = 0; i < nodeCount; i++)
            {
                _nodes[i] = nodes[i];
            }
        }

        public bool Create(int newLevelCount)
        {
            Reset();

            _levelCount = newLevelCount;

            //生成空间
            int treeNodeCount = (int)Math.Pow(2, _levelCount);
            _nodes = new float[treeNodeCount];

            //根据level,levelPos 生成 index
            for (int i = 0; i < _levelCount; i++)
            {
                int levelNodeCount = (int)Math.Pow(2, i);
                for (int j = 0; j < levelNodeCount ;j++)
                {
                    // Each slot receives its own index, e.g. slot 5 holds 5.0; slot 0 stays 0.
                    _nodes[levelNodeCount + j] = levelNodeCount + j;
                }
            }
            return true;
        }

        public void InitValue(float t)
        {
            if (_nodes != null)
            {
                for (int i = 0; i < _nodes.Length; i++)
                {
                    _nodes[i] = t;
                }
            }
        }

        private int GetBufPos(int level, int levelPos)
        {
            return (int)Math.Pow(2, level) + levelPos;

        }

        private void SetNodeValue(int level, int levelPos, float t)
        {
            int index = GetBufPos(level, levelPos);
            // Indices past the array are ignored on write and read back as 0.
            if (index < _nodes.Length)
            {
                _nodes[index] = t;
            }
        }

        private float GetNodeValue(int level, int levelPos)
        {
            int index = GetBufPos(level, levelPos);
            if (index < _nodes.Length)
            {
                return _nodes[index];
            }
            return 0;
        }
        private bool GetSubTree(int startLevel, int startPos, TypedTree treeResult)
        {
            treeResult.Reset();
            //这里没有考虑 levelCut数量从该节点增长到最大的深度
            int newLevelCount = _levelCount - startLevel;

            treeResult.Create(newLevelCount);

            for (int i = 0; i < newLevelCount; i++)
            {
                int levelNodeCount = (int)Math.Pow(2, i);
                for (int j = 0; j < levelNodeCount; j++)
                {
                    // Node j at depth i below (startLevel, startPos) is at position startPos*2^i +
                    // j; e.g. below level 1, position 1, depth 1 reads slots 6 and 7, the children
                    // of slot 3.
                    treeResult.SetNodeValue(i, j, GetNodeValue(i + startLevel, startPos*levelNodeCount+j));
                }
            }

            return true;
        }

        private bool CutLeaf(int levelCutCount, TypedTree treeResult)
        {
            // Cutting as many levels as the tree has, or more, fails; e.g. 4 levels with 1 cut
            // copy slots 1-7 into a 3-level tree.
            if (levelCutCount >= _levelCount)
            {
                return false;
            }
            int newLevelCount = _levelCount - levelCutCount;
            treeResult.Create(newLevelCount);

            for (int i = 0; i < newLevelCount; i++)
            {
                int levelNodeCount = (int)Math.Pow(2, i);
                for (int j = 0; j < levelNodeCount; j++)
                {
                    treeResult.SetNodeValue(i, j, GetNodeValue(i, j));
                }
            }
            return true;
        }

        private bool ReplaceSubTree(TypedTree treeSrc, int insertLevel, int insertPos)
        {
            int srcLevelCount = treeSrc.LevelCount;
            // Fails when the source tree, placed at insertLevel, would reach deeper than this
            // tree; source node (i, j) lands at (insertLevel+i, insertPos*2^i + j).
            if (srcLevelCount+ insertLevel > _levelCount)
            {
                return false;
            }
            for (int i = 0; i < srcLevelCount; i++)
            {
                int levelNodeCount = (int)Math.Pow(2, i);
                for (int j = 0; j < levelNodeCount; j++)
                {
                    SetNodeValue(i+insertLevel, insertPos * levelNodeCount + j, treeSrc.GetNodeValue(i,j));
                }
            }
            return true;
        }
    }
}
