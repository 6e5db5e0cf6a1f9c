/*
 * Spatial index over spheres that clusters small objects for near-neighbour search and keeps
 * larger ones in a separate list that is scanned in full. A new small object joins the first
 * existing cluster whose centre lies within _minRadius, which moves that centre to the mean of its
 * members, or else starts a new cluster at its own position. Objects with a radius above
 * _minRadius skip clustering. Search tests cluster centres against a widened radius, then each
 * member of a passing cluster, then every large object, comparing centre distance with the sum of
 * radii.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrarix.Kernel.Mat.Index
{
    /// <summary>
    /// 球索引
    /// </summary>
    public class SphereIndex<T>
    {
        private class ObjectUnit//球单元
        {
            public T obj;//对象
            public double radius;//球半径
            public Point3 center;//球心

            public ObjectUnit(T obj, double radius, Point3 center)
            {
                this.obj = obj;
                this.radius = radius;
                this.center = center;
            }
        }

        private class DistanceIndexGroupUnit//组
        {
            /// <summary>
            /// Mean of all member positions, updated on each join.
            /// </summary>
            public Point3 ptCenter;
            public List<ObjectUnit> objs = new List<ObjectUnit>();
        }


        private double _minSquareRadius;//_minRadius平方
        private double _minRadius;//最小半径
        /// <summary>
        /// Used as a cheap per-axis prefilter in AddToIndex; set to twice _minRadius.
        /// </summary>
        private double _minRadiusLinear;//单边方格宽度，对角线就是2*_minRadius
        private int _count = 0;//记录个数

        private List<DistanceIndexGroupUnit> _groups = new List<DistanceIndexGroupUnit>();
        /// <summary>
        /// Objects with a radius above _minRadius, never clustered and visited on every search.
        /// </summary>
        private List<ObjectUnit> _largeObjs = new List<ObjectUnit>();

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="minRadius">最小半径</param>
        public SphereIndex(double minRadius)
        {
            Init(minRadius);
        }

        /// <summary>
        /// Derives the squared and doubled radius once for AddToIndex and Search; e.g. minRadius 2
        /// gives 4 and 4.
        /// </summary>
        private void Init(double minRadius)
        {
            Clear();

            _minRadius = minRadius;
            _minSquareRadius = _minRadius * _minRadius;
            _minRadiusLinear = minRadius * 2;
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Radius settings survive Clear; only the contents and count are reset.
            _count = 0;
            _groups = new List<DistanceIndexGroupUnit>();
            _largeObjs = new List<ObjectUnit>();
        }

        /// <summary>
        /// 计数
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// 添加到索引
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="pos"></param>
        /// <param name="objectRadius"></param>
        /// <returns></returns>
        public bool AddToIndex(T obj, Point3 pos, double objectRadius)
        {
            int groupCount = _groups.Count;
            // The cap is tested before the object is classified, so once the cluster count passes
            // 2048 even large objects are refused with false.
            if (groupCount > 2048) return false;//超出最大上限,将抛弃

            // A radius exactly equal to _minRadius still goes into clustering.
            if (objectRadius > _minRadius)
            {
                _largeObjs.Add(new ObjectUnit(obj, objectRadius, pos));
                _count++;
                return true;//大物件都放到大物件列表单独处理
            }

            bool done = false;
            double delx;
            double dely;
            double delz;

            // First fit, not nearest: clusters are tried in creation order and the loop stops at
            // the first one close enough.
            for (int i = 0; i < groupCount; i++)
            {
                DistanceIndexGroupUnit grp = _groups[i];

                delx = Math.Abs(grp.ptCenter.X - pos.X);
                dely = Math.Abs(grp.ptCenter.Y - pos.Y);
                delz = Math.Abs(grp.ptCenter.Z - pos.Z);

                // Only a quick skip: a cluster is passed over when both the X and Z gaps reach
                // twice _minRadius, and the squared-distance test below decides the rest.
                if (delx < _minRadiusLinear || delz < _minRadiusLinear)//在同一个块附近,这个判断先做比较快
                {
                    // Strictly inside: with _minRadius 1, a point exactly 1 from the centre does
                    // not join and may open a new cluster.
                    if (delx * delx + dely * dely + delz * delz < _minSquareRadius)
                    {
                        double x;
                        double y;
                        double z;

                        //增加一个新对象,增加向量的中心点
                        Point3 pt = grp.ptCenter;
                        int n = grp.objs.Count;
                        // Running mean: a cluster of 3 centred at X=0 joined by a point at X=4
                        // moves to 0*3/4 + 4*1/4 = 1.
                        double n1 = n / (n + 1.0);
                        double n2 = 1.0 / (n + 1.0);
                        x = pt.X * n1 + pos.X * n2;//重新计算中心
                        y = pt.Y * n1 + pos.Y * n2;
                        z = pt.Z * n1 + pos.Z * n2;
                        pt.X = x;
                        pt.Y = y;
                        pt.Z = z;
                        grp.ptCenter = pt;
                        grp.objs.Add(new ObjectUnit(obj, objectRadius, pos));

                        done = true;
                        break;
                    }
                }
            }

            if (!done)
            {
                //生成一个新的组
                DistanceIndexGroupUnit grp = new DistanceIndexGroupUnit();
                // A new cluster is centred on its first member.
                grp.ptCenter = pos;
                grp.objs.Add(new ObjectUnit(obj, objectRadius, pos));
                _groups.Add(grp);
            }

            // Counts objects placed in clusters; large objects were already counted above.
            _count++;
            return true;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="radius"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public bool Search(Point3 pos, double radius, out List<T> results)
        {
            results = new List<T>();
            // Groups are matched by centre distance, the query radius plus 2*_minRadius, because
            // members can drift from a moving centre; each member is then tested exactly.
            double searchRadius = radius + _minRadius * 2;//方格对角线长度
            double searchSquareRadius = searchRadius * searchRadius;

            int gpCount = _groups.Count;
            for (int i = 0; i < gpCount; i++)
            {
                DistanceIndexGroupUnit grp = _groups[i];

                // Squared distance avoids a square root per cluster; e.g. radius 3 with _minRadius
                // 1 admits clusters whose centres are closer than 5.
                if (Point3.DistanceSquared(grp.ptCenter, pos) < searchSquareRadius)
                {
                    for (int j = 0; j < grp.objs.Count; j++)
                    {
                        ObjectUnit unit = grp.objs[j];

                        // Spheres that only touch are left out because the comparison is strict.
                        if (Point3.Distance(pos, unit.center) < radius + unit.radius)
                        {
                            results.Add(unit.obj);
                        }
                    }
                }
            }


            // Large objects are not partitioned, so each search visits all of them.
            int largeObj = _largeObjs.Count;
            for (int i = 0; i < largeObj; i++)
            {
                ObjectUnit unit = _largeObjs[i];

                if (Point3.Distance(pos, unit.center) < radius + unit.radius)
                {
                    results.Add(unit.obj);
                }
            }

            // results is never null; the bool only tells whether anything matched.
            return results.Count > 0;
        }
    }
}
