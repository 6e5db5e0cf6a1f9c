/*
 * Buckets triangles by their bounding boxes into a uniform grid over the X and Z axes, so that a
 * box query only tests the triangles listed in the cells it covers. The constructor takes the
 * combined extent of all boxes and splits it into xCount by zCount cells. It then adds each
 * triangle's index to every cell its box spans. SelectHash maps the query box to a range of cells,
 * gathers those indices, and keeps the ones whose full box intersects the query. Y plays no part
 * in choosing cells.
 */
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using System.Collections.Generic;

namespace Ralrarix.ExtData.Osg
{
    class FlatTriIndex
    {
        /// <summary>
        /// Cells are created lazily by AddTriNo, so a cell that no triangle touches stays null.
        /// </summary>
        List<int>[,] _grid;
        float _xOrg, _zOrg, _xStep, _zStep;
        int _xCount, _zCount;
        BoundingBox[] _triBounds;

        public FlatTriIndex(BoundingBox[] triBounds, int xCount = 16, int zCount = 16)
        {
            _xCount = xCount;
            _zCount = zCount;
            _triBounds = triBounds;
            var bounds = MathFHelper.CalcBounds(triBounds);
            _xOrg = (float)bounds.Min.X;
            _zOrg = (float)bounds.Min.Z;
            // The extent is divided evenly: an extent of 160 split into 16 cells gives a step of
            // 10.
            _xStep = (float)(bounds.Max.X - bounds.Min.X) / xCount;
            _zStep = (float)(bounds.Max.Z - bounds.Min.Z) / zCount;
            _grid = new List<int>[xCount, zCount];
            for (int triNo = 0; triNo < triBounds.Length; triNo++)
            {
                var bound = triBounds[triNo];

                int xIndex, zIndex, xIndex1, zIndex1;
                ToBoundsGridCoord(bound, out xIndex, out zIndex, out xIndex1, out zIndex1);

                for (int i = xIndex; i <= xIndex1; i++)
                {
                    for (int j = zIndex; j <= zIndex1; j++)
                    {
                        AddTriNo(i, j, triNo);
                    }
                }
            }
        }

        void AddTriNo(int xIndex, int zIndex, int triNo)
        {
            var list = _grid[xIndex, zIndex];

            if(list==null)
            {
                list = new List<int>();
                _grid[xIndex, zIndex] = list;
            }

            list.Add(triNo);
        }

        void ToGridCoord(float x,float z,out int xIndex,out int zIndex)
        {
            // Coordinates are truncated and then clamped. With origin 0 and step 10, x = 35 maps
            // to 3, x = 160 maps to 16 and clamps to 15, and x = -15 maps to -1 and clamps to 0. A
            // query box outside the extent therefore still lands on the edge cells.
            xIndex = (int)((x - _xOrg) / _xStep);
            zIndex = (int)((z - _zOrg) / _zStep);

            xIndex = MathHelper.Clamp(xIndex, 0, _xCount - 1);
            zIndex = MathHelper.Clamp(zIndex, 0, _zCount - 1);
        }

        void ToBoundsGridCoord(BoundingBox bounds, out int x0, out int z0,out int x1,out int z1)
        {
            ToGridCoord(bounds.Min.X, bounds.Min.Z,out x0,out z0);
            ToGridCoord(bounds.Max.X,bounds.Max.Z,out x1,out z1);
        }

        public List<int> Select(BoundingBox bounds)
        {
            return new List<int>(SelectHash(bounds));
        }

        public HashSet<int> SelectHash(BoundingBox bounds)
        {
            HashSet<int> vals = new HashSet<int>();

            int xIndex, xIndex1, zIndex, zIndex1;
            ToBoundsGridCoord(bounds, out xIndex,out zIndex,out xIndex1,out zIndex1);

            for (int i = xIndex; i <= xIndex1;i++)
            {
                for (int j = zIndex; j <= zIndex1; j++)
                {
                    var list = _grid[i, j];
                    if (list != null)
                    {
                        for (int k = 0; k < list.Count; k++)
                        {
                            int triNo = list[k];
                            //lazy compute
                            if(_triBounds[triNo].Intersects(bounds))
                            {
                                vals.Add(triNo);
                            }
                        }                        
                    }
                }
            }
            return vals;
        }
    }
}
