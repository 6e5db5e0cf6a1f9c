/*
 * Keeps a list of distinct vertices inside a fixed box and uses an octree over that box to find
 * earlier vertices near a new position. Add asks FindNearestDupVertex for a match within the
 * precision distance. If one is found, Add returns that vertex's number; otherwise it appends a
 * new VertexCalc to both the octree and the list. Each vertex number equals its position in the
 * list, and GetVertex and Count rely on that.
 */
using Ralrarix.Kernel;
using System;
using System.Collections.Generic;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 用定位八叉树索引来快速定点索引
    /// </summary>
    public class FixRangeVertexIndex
    {
        OctreeIndex<VertexCalc> _octIndex;
        BoundingBox _bounds;
        float _precision;
        List<VertexCalc> _verts = new List<VertexCalc>();

        public FixRangeVertexIndex(BoundingBox bounds, float precision)
        {
            this._bounds = bounds;
            // This is the diagonal length of the bounds, used as the base for the precision floor.
            // For example, a box from (0,0,0) to (300,400,0) gives 500, so precision cannot drop
            // below 0.5.
            var lth = (this._bounds.Max - this._bounds.Min).Length();
            //不能小于bounds的0.1%
            this._precision = Math.Max(precision, lth * 0.001f);
            _octIndex = new OctreeIndex<VertexCalc>(bounds.Min, bounds.Max, 32, 8);
        }

        public int Count { get { return _verts.Count; } }

        public BoundingBox Bounds
        {
            get { return _bounds; }
        }

        public List<VertexCalc> EnumAllVertex()
        {
            // A new list is returned, so callers can add or remove entries freely, but the
            // VertexCalc objects inside are the same ones the index holds.
            return new List<VertexCalc>(_verts);
        }

        public VertexCalc GetVertex(int no)
        {
            if (no >= 0 && no < _verts.Count)
                return _verts[no];
            return null;
        }

        public int Add(Vector3 position, int dataId)
        {
            // When a match exists, the stored vertex is kept unchanged and the dataId passed here
            // is not recorded.
            int no = FindNearestDupVertex(position);
            if (no >= 0)
                return no;

            // Using the current count as the number keeps each vertex's No equal to its list
            // index.
            var vc = new VertexCalc(_verts.Count, position, dataId, this._precision);
            _octIndex.Add(vc);
            _verts.Add(vc);
            return vc.No;
        }

        public int FindNearestDupVertex(Vector3 position)
        {
            // The query box is an axis-aligned cube with half-width equal to precision, so a match
            // near a corner can be up to about 1.73 times precision away.
            var selRect = new BoundingBox(
            position - new Vector3(this._precision, this._precision, this._precision),
            position + new Vector3(this._precision, this._precision, this._precision));

            var list = _octIndex.Select(new OctreeBoxSelector<VertexCalc>(selRect));
            if (list.Count <= 0)
                return -1;

            float minDistance = float.MaxValue;
            int minNo = -1;

            // A single candidate is returned without any distance check.
            if (list.Count == 1)
                return list[0].No;

            foreach (var vc in list)
            {
                // Squared distances order candidates the same way true distances do. On a tie, the
                // first candidate found is kept.
                float distance = Vector3.DistanceSquared(position, vc.Position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    minNo = vc.No;
                }
            }
            return minNo;
        }
    }
}
