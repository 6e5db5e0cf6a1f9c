using System;

namespace Ralrarix.ToolLib.Terrain
{
    /// <summary>
    /// 规则网格转三角网：每 step x step 个格子为一个单元，每个单元两个三角形。
    /// The last row and column of cells are cut short when the grid size is not a multiple of
    /// step, so the grid edge is always reached.
    /// </summary>
    public class GridToTriangle : TriConvertBase
    {
        private readonly int _step;

        public GridToTriangle(int step)
        {
            _step = step;
        }

        protected override bool CommitCreate()
        {
            for (int z0 = 0; z0 < _patchSize; z0 += _step)
            {
                int z1 = Math.Min(z0 + _step, _patchSize);
                for (int x0 = 0; x0 < _patchSize; x0 += _step)
                {
                    int x1 = Math.Min(x0 + _step, _patchSize);
                    // Same diagonal as the two base triangles of RoamGridToTriangle.
                    AddTriangle(x1, z0, x0, z1, x0, z0);
                    AddTriangle(x0, z1, x1, z0, x1, z1);
                }
            }
            return true;
        }
    }
}
