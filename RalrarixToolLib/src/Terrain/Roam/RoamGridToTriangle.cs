/*
 * RTIN 实现RTIN算法 
 * RTIN即RightTriangle Irregular Network
 * 
 * 1. 将一片区域分为2个直角三角形
 * 2. 循环分割，描述误差为分割的对角组合点-对角组合点的中点，形成更小的直角三角形
 */

using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Terrain;

namespace Ralrarix.ToolLib.Terrain.Roam
{
    /// <summary>
    /// Turns the base class's square height patch of size _patchSize into triangles with a binary
    /// triangle tree. Two right triangles share the diagonal, and each triangle's worst height
    /// error is precomputed into a variance tree. Triangles are split while their error exceeds
    /// _variance or their hypotenuse is longer than _maxSplitSize. Reset builds the variance trees,
    /// then CommitCreate tessellates and emits every leaf through AddTriangle.
    /// </summary>
    public class RoamGridToTriangle : TriConvertBase
    {
        //分割的增量容许误差
        private readonly float _variance;

        //分割后最大的构成边长
        private readonly int _maxSplitSize;

        //每个节点压在属于自己的顶点位置的偏移量，树节点数与顶点数,tree存储以下标为0开始的二叉树数据
        private TypedTree _treeVarLeft;

        /// <summary>
        /// Variance tree for the root triangle whose apex is (_patchSize, _patchSize); the left
        /// tree covers the one with apex (0, 0).
        /// </summary>
        private TypedTree _treeVarRight;

        //左右树的差异，(差异数据，下标即为对应节点的编号)
        private float[] _leftVariances;

        private float[] _rightVariances;
        /// <summary>
        /// Points at either the left or the right variance array; each root recursion sets it
        /// first, so both trees use the same node numbering starting at 1.
        /// </summary>
        private float[] _currentVariances;

        /// <summary>
        /// The two roots are each other's base neighbor across the shared diagonal.
        /// </summary>
        private TriTreeNode _baseLeft;
        private TriTreeNode _baseRight;

        public RoamGridToTriangle(int maxSplitSize, float variance)
        {
            _variance = variance;
            _maxSplitSize = maxSplitSize;
        }

        private void InitVariantTree()
        {
            _baseLeft = new TriTreeNode();
            _baseRight = new TriTreeNode();
            _baseLeft.BaseNeighbor = _baseRight;
            _baseRight.BaseNeighbor = _baseLeft;

            // Node numbers start at 1, with children 2n and 2n+1. Example: _patchSize 10 gives
            // 200, log2(200) is about 7.6, so the trees get 8 levels and 256 slots.
            int variationCount = _patchSize * _patchSize * 2;
            //将二叉树个数2^levelcount>总数
            int treeLevelCount = (int)(System.Math.Log(variationCount) / System.Math.Log(2)) + 1;

            _treeVarLeft = new TypedTree();
            _treeVarRight = new TypedTree();
            _treeVarLeft.Create(treeLevelCount);
            _treeVarRight.Create(treeLevelCount);
            // Zero overwrites the index values that Create wrote, so nodes never reached by
            // ComputeVariance read as no error.
            _treeVarLeft.InitValue(0);
            _treeVarRight.InitValue(0);

            _leftVariances = _treeVarLeft.Nodes;
            _rightVariances = _treeVarRight.Nodes;

            ComputeVariance();
        }

        protected override void Reset()
        {
            // base.Reset runs first, so InitVariantTree works on the state it leaves.
            base.Reset();
            InitVariantTree();
        }

        protected override bool CommitCreate()
        {
            // Tessellate must run first because CreateTriangles walks the children it creates.
            Tessellate();

            CreateTriangles();

            return true;
        }

        public void ComputeVariance()
        {
            _currentVariances = _leftVariances;
            // Left root: left corner (_patchSize, 0), right corner (0, _patchSize), apex (0, 0).
            // The right root swaps the two corners and has apex (_patchSize, _patchSize).
            RecursComputeVariance(_patchSize, 0, GetHeight(_patchSize, 0), 0, _patchSize, GetHeight(0, _patchSize), 0, 0,
                                  GetHeight(0, 0), 1);

            _currentVariances = _rightVariances;
            RecursComputeVariance(0, _patchSize, GetHeight(0, _patchSize), _patchSize, 0, GetHeight(_patchSize, 0),
                                  _patchSize, _patchSize, GetHeight(_patchSize, _patchSize), 1);
        }

        private float RecursComputeVariance(int leftX, int leftZ, float leftY, int rightX, int rightZ, float rightY,
                                            int apexX, int apexZ, float apexY, int nodeNo)
        {
            int centerX = (leftX + rightX) >> 1;
            int centerZ = (leftZ + rightZ) >> 1;
            //顶点插值的和四分值的差值
            float variance;
            var centerY = GetHeight(centerX, centerZ);

            // Error is the height at the hypotenuse midpoint minus the mean of its ends, e.g. 10 -
            // (4+8)/2 = 4. A negative error is halved and made positive, so a midpoint of 2 gives
            // 2.
            variance = centerY - (leftY + rightY) * 0.5f;
            if (variance < 0)
                variance *= -0.5f;

            // Children are visited only while the hypotenuse spans 4 or more cells on an axis.
            // Each child uses the midpoint as its apex, and the parent keeps the largest of its
            // own and both children's errors.
            if (System.Math.Abs(leftX - rightX) >= 4 || System.Math.Abs(leftZ - rightZ) >= 4)
            {
                //  Get the children's variance (not including ourself)
                float lVariance = RecursComputeVariance(apexX, apexZ, apexY, leftX, leftZ, leftY, centerX, centerZ,
                                                        centerY, nodeNo << 1);
                float rVariance = RecursComputeVariance(rightX, rightZ, rightY, apexX, apexZ, apexY, centerX, centerZ,
                                                        centerY, 1 + (nodeNo << 1));
                variance = System.Math.Max(variance, lVariance);
                variance = System.Math.Max(variance, rVariance);
            }

            // Nodes numbered past the array are not stored, but their error is still passed up to
            // their parents.
            if (nodeNo < _treeVarLeft.NodeCount)
                _currentVariances[nodeNo] = variance;

            return variance;
        }

        public void Tessellate()
        {
            _currentVariances = _leftVariances;
            TessellateRecursive(_baseLeft, _patchSize, 0, 0, _patchSize, 0, 0, 1);

            _currentVariances = _rightVariances;
            TessellateRecursive(_baseRight, 0, _patchSize, _patchSize, 0, _patchSize, _patchSize, 1);
        }

        private void TessellateRecursive(TriTreeNode tri, int leftX, int leftZ, int rightX, int rightZ, int apexX, int apexZ, int nodeNo)
        {
            // A hypotenuse of at most one cell on each axis cannot be split further.
            if (System.Math.Abs(leftX - rightX) <= 1 && System.Math.Abs(leftZ - rightZ) <= 1)
            {
                return;
            }

            float variance;
            int centerX = (leftX + rightX) >> 1;
            int centerZ = (leftZ + rightZ) >> 1;

            //计算差异是否大于允许保留的误差，超过误差将继续分割
            if (nodeNo < _treeVarLeft.NodeCount)
            {
                variance = _currentVariances[nodeNo];
            }
            else
            {
                // Nodes with no stored error count as float.MaxValue, so they always split.
                variance = float.MaxValue;
            }

            if (variance > _variance || System.Math.Abs(leftX - rightX) > _maxSplitSize || System.Math.Abs(leftZ - rightZ) > _maxSplitSize)
            {
                // Split may also split neighbors so that shared edges stay matched.
                Split(tri); //   Create children
                if (tri.RightChild != null)
                {
                    if (System.Math.Abs(leftX - rightX) >= 2 || System.Math.Abs(leftZ - rightZ) >= 2)
                    {
                        TessellateRecursive(tri.LeftChild, apexX, apexZ, leftX, leftZ, centerX, centerZ, nodeNo << 1);
                        TessellateRecursive(tri.RightChild, rightX, rightZ, apexX, apexZ, centerX, centerZ,
                                            1 + (nodeNo << 1));
                    }
                }
            }
        }

        /// <summary>
        /// Splits a triangle into two at its hypotenuse midpoint. If the base neighbor is not
        /// paired with this triangle across the same edge, the neighbor is split first. That way
        /// both sides of an edge carry the same midpoint and no gap opens between levels.
        /// </summary>
        private void Split(TriTreeNode tri)
        {
            if (tri.LeftChild != null)
                return;

            //递归分割基础临近的三角形
            if (tri.BaseNeighbor != null && tri.BaseNeighbor.BaseNeighbor != tri)
            {
                Split(tri.BaseNeighbor);
            }

            tri.LeftChild = new TriTreeNode();
            tri.RightChild = new TriTreeNode();
            if (tri.LeftChild == null)
            {
                return;
            }

            // Each child takes one outer neighbor as its base neighbor, and the two children are
            // each other's side neighbors.
            tri.LeftChild.BaseNeighbor = tri.LeftNeighbor;
            tri.LeftChild.LeftNeighbor = tri.RightChild;
            tri.RightChild.BaseNeighbor = tri.RightNeighbor;
            tri.RightChild.RightNeighbor = tri.LeftChild;

            // Whichever link of the old neighbor pointed at tri is moved to the child that now
            // touches it.
            if (tri.LeftNeighbor != null)
            {
                if (tri.LeftNeighbor.BaseNeighbor == tri)
                    tri.LeftNeighbor.BaseNeighbor = tri.LeftChild;
                else if (tri.LeftNeighbor.LeftNeighbor == tri)
                    tri.LeftNeighbor.LeftNeighbor = tri.LeftChild;
                else if (tri.LeftNeighbor.RightNeighbor == tri)
                    tri.LeftNeighbor.RightNeighbor = tri.LeftChild;
            }

            if (tri.RightNeighbor != null)
            {
                if (tri.RightNeighbor.BaseNeighbor == tri)
                    tri.RightNeighbor.BaseNeighbor = tri.RightChild;
                else if (tri.RightNeighbor.RightNeighbor == tri)
                    tri.RightNeighbor.RightNeighbor = tri.RightChild;
                else if (tri.RightNeighbor.LeftNeighbor == tri)
                    tri.RightNeighbor.LeftNeighbor = tri.RightChild;
            }

            if (tri.BaseNeighbor != null)
            {
                // If the base neighbor is already split, its children and ours are cross-linked.
                // Otherwise splitting it reaches this branch from its side and links both pairs.
                if (tri.BaseNeighbor.LeftChild != null)
                {
                    tri.BaseNeighbor.LeftChild.RightNeighbor = tri.RightChild;
                    tri.BaseNeighbor.RightChild.LeftNeighbor = tri.LeftChild;
                    tri.LeftChild.RightNeighbor = tri.BaseNeighbor.RightChild;
                    tri.RightChild.LeftNeighbor = tri.BaseNeighbor.LeftChild;
                }
                else
                {
                    Split(tri.BaseNeighbor);
                }
            }
            else
            {
                //  An edge triangle, trivial case.
                tri.LeftChild.RightNeighbor = null;
                tri.RightChild.LeftNeighbor = null;
            }
        }

        // Once the classification has been performed, this function creates the indices
        // so that the two regions can be rendered. 
        public void CreateTriangles()
        {
            CreateTrianglesRecursive(_baseLeft, _patchSize, 0, 0, _patchSize, 0, 0);
            CreateTrianglesRecursive(_baseRight, 0, _patchSize, _patchSize, 0, _patchSize, _patchSize);
        }

        private void CreateTrianglesRecursive(TriTreeNode triNode, int leftX, int leftZ, int rightX, int rightZ, int apexX, int apexZ)
        {
            // Leaves are emitted with corners in left, right, apex order; internal nodes pass the
            // corners down the same way Tessellate does.
            if (triNode.LeftChild != null)
            {
                var centerX = (leftX + rightX) >> 1;
                var centerZ = (leftZ + rightZ) >> 1;
                CreateTrianglesRecursive(triNode.LeftChild, apexX, apexZ, leftX, leftZ, centerX, centerZ);
                CreateTrianglesRecursive(triNode.RightChild, rightX, rightZ, apexX, apexZ, centerX, centerZ);
            }
            else
            {
                AddTriangle(leftX, leftZ, rightX, rightZ, apexX, apexZ);
            }
        }
    }
}
