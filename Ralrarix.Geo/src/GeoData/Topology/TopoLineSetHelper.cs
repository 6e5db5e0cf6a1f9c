/*
 * Provides generic operations over a topology line set, working only through its read and update
 * interfaces so that any node and line types fit. Lookups find the node or line nearest a point,
 * optionally within a radius, and Intersects tests a polyline against the set's lines. Project and
 * UnProject rewrite node positions and line points through a coordinate projection. Clip,
 * FilterByNodeNos and CreateFromLines load a chosen set of lines, with their end nodes, into a
 * destination set. SplitLines cuts destination lines at given points.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Mat;

namespace Ralrarix.GeoData.Topology
{
    public class TopoLineSetHelper<TNode, TLine>
        where TNode : class, ITopoNode
        where TLine : class, ITopoLine
    {
        /// <summary>
        /// Returns the node type's null object when the set is null.
        /// </summary>
        public TNode FindNearestNodeFromSet(ITopoLineSetRead<TNode, TLine> lineSet, Point center, double radius = 0)
        {
            if (lineSet == null)
                return SystemHelper.NullObject<TNode>();

            List<TNode> nodes;

            // 有效半径, 加入外扩系数, 防止点(中心点)紧贴 查找视域
            if (radius > 0)
            {
                // The search box has a half-width of 1.5 times the radius. Radius 10 around (100,
                // 50) queries x 85..115, y 35..65, and FindNearestNode applies the exact radius.
                // With no radius, every node is scanned.
                double r = radius * 1.5;
                nodes = lineSet.SelectNodes(new Rect(center.X - r, center.Y - r, r * 2, r * 2));
            }
            else
                nodes = lineSet.EnumNodes();

            return FindNearestNode(nodes, center, radius);
        }

        public TNode FindNearestNode(List<TNode> nodes, Point center, double radius = 0)
        {
            // An empty list gives the node type's null object.
            if (nodes.Count <= 0)
                return SystemHelper.NullObject<TNode>();

            // Node distances are squared, so the radius is squared as well: radius 3 accepts
            // squared distances below 9. Only a strictly closer node wins, so on a tie the earlier
            // node stays.
            double minDist = radius > 0 ? radius * radius : double.MaxValue;
            TNode resultNode = SystemHelper.NullObject<TNode>();

            foreach (TNode node in nodes)
            {
                double dist = Math2.SquareDistancePoint(node.Position, center);

                if (dist < minDist)
                {
                    minDist = dist;
                    resultNode = node;
                }
            }

            return resultNode;
        }

        public TLine FindNearestLineFromSet(ITopoLineSetRead<TNode, TLine> lineSet, Point center, double radius = 0)
        {
            List<TLine> lines;

            if (radius > 0)
            {
                // 有效半径, 加入外扩系数, 防止点(中心点)紧贴 查找视域
                double r = radius * 1.5;
                // The search box is widened in the same way as in FindNearestNodeFromSet; without
                // a radius, every line is scanned.
                lines = lineSet.SelectLines(new Rect(center.X - r, center.Y - r, r * 2, r * 2));
            }
            else
                lines = lineSet.EnumLines();

            return FindNearestLine(lines, center, radius);
        }

        public TLine FindNearestLine(List<TLine> lines, Point center, double radius = 0)
        {
            if (lines.Count <= 0)
                return SystemHelper.NullObject<TLine>();

            // DistancePL results are compared against the radius as given. A line exactly at the
            // radius is not taken, and on a tie the earlier line stays.
            double minDist = radius > 0 ? radius : double.MaxValue;
            TLine resultLine = SystemHelper.NullObject<TLine>();

            foreach (TLine line in lines)
            {
                double dist = Math2.DistancePL(center, line.Points);

                if (dist < minDist)
                {
                    minDist = dist;
                    resultLine = line;
                }
            }

            return resultLine;
        }

        /// <summary>
        /// double allowEndPrecision = DefaultAllowEndPrecisionOfIntersects
        /// allowEndPrecision == -1, 包含相交对象的所有端点, 通常用于编辑时自动吸住(捕捉到)端点
        /// allowEndPrecision == 0, 不包含任何端点
        /// allowEndPrecision > 0, 用来区别端点相交，通常要传入绘制时拉橡皮筋线的宽度精度值, 即绘制点的缓冲半径
        /// </summary>
        /// <param name="lineSet"></param>
        /// <param name="pointsTest"></param>
        /// <param name="allowEndPrecision"></param>
        /// <returns></returns>
        public bool Intersects(ITopoLineSetRead<TNode, TLine> lineSet, Point[] pointsTest, double allowEndPrecision = -1)
        {
            // Returns false for a null set.
            if (lineSet == null)
                return false;

            // A test path needs at least two points.
            if (pointsTest == null || pointsTest.Length < 2)
                return false;

            // 交点测试
            Rect range = Math2.CalcRange(pointsTest);
            // Only lines the set returns for the test path's bounding rectangle are tested.
            List<TLine> lines = lineSet.SelectLines(range);

            if (lines.Count <= 0)
                return false;

            foreach (TLine line in lines)
            {
                Point ptInter;
                // Only the single intersection point from IntersectOnePoint is checked for each
                // line.
                if (Math2.IntersectOnePoint(line.Points, pointsTest, out ptInter))
                {
                    // A precision of zero or below accepts any crossing at once.
                    if (allowEndPrecision <= 0)
                        return true;

                    // Otherwise the crossing must lie at least allowEndPrecision from both ends of
                    // the test path. With precision 2, a crossing 1 unit from the first test point
                    // is passed over, and the next line is tried.
                    if (Math2.DistancePP(pointsTest[0], ptInter) >= allowEndPrecision &&
                        Math2.DistancePP(pointsTest[pointsTest.Length - 1], ptInter) >= allowEndPrecision)
                        return true;
                    else
                        continue;
                }
            }

            return false;
        }

        public void Project(ITopoLineSetRead<TNode, TLine> lineSet, ICoordProject proj)
        {
            if (lineSet == null)
                return;

            // 筛选节点 
            List<TNode> nodes = lineSet.EnumNodes();
            // Nodes, then lines, are handled in key order by INoObjectComparer. Each node's 2D
            // position is projected and stored back as a 3D point.
            nodes.Sort(new INoObjectComparer());

            for (int i = 0; i < nodes.Count; i++)
            {
                TNode rec = nodes[i];
                rec.Position3 = Point3.FromPoint(proj.Project( rec.Position));
            }

            // 筛选线段
            List<TLine> lines = lineSet.EnumLines();
            lines.Sort(new INoObjectComparer());

            for (int i = 0; i < lines.Count; i++)
            {
                TLine rec = lines[i];
                // Each line's 2D points are projected as one array and stored back as new 3D
                // points.
                rec.Points3 = Point3.FromPointArray(proj.ProjectPoints(rec.Points)).ToArray();
            }
        }

       
        public void UnProject(ITopoLineSetRead<TNode, TLine> lineSet, ICoordProject proj)
        {
            if (lineSet == null)
                return;

            // Nothing is changed without a projection.
            if (proj == null)
                return;

            // 筛选节点
            List<TNode> nodes = lineSet.EnumNodes();
            nodes.Sort(new INoObjectComparer());

            for (int i = 0; i < nodes.Count; i++)
            {
                TNode rec = nodes[i];
                rec.Position3 = Point3.FromPoint(proj.UnProject(rec.Position));
            }

            // 筛选线段
            List<TLine> lines = lineSet.EnumLines();
            lines.Sort(new INoObjectComparer());

            for (int i = 0; i < lines.Count; i++)
            {
                TLine rec = lines[i];
                rec.Points3 = Point3.FromPointArray(proj.UnProjectPoints(rec.Points)).ToArray();
            }
        }

        public void Clip(ITopoLineSetRead<TNode, TLine> srcLineSet, ITopoLineSetUpdate<TNode, TLine> destLineSet, Point[] areaPoints, bool allowIntersect = false)
        {
            // 投影的过程中防止空间图元也会存在相对顺序问题, 需要特殊处理
            if (srcLineSet == null || destLineSet == null)
                return;

            if (areaPoints == null || areaPoints.Length < 3)
                return;

            // The area polygon is closed through MakePolyClose before the containment tests.
            areaPoints = Math2.MakePolyClose(areaPoints);

            // 筛选
            List<TLine> lines = srcLineSet.EnumLines();
            lines.Sort(new INoObjectComparer());

            // Lines fully inside the area are kept, and with allowIntersect, lines crossing its
            // boundary are kept too. The set holds each line once.
            HashSet<TLine> filterLines = new HashSet<TLine>();

            foreach (TLine line in lines)
            {
                if (Math2.ContainsLine(areaPoints, line.Points))
                    filterLines.Add(line);
                else if (allowIntersect && Math2.Intersects(areaPoints, line.Points))
                    filterLines.Add(line);
            }

            // The kept lines reach the destination through CreateFromLines, which also brings
            // their end nodes.
            CreateFromLines(srcLineSet, destLineSet, new List<TLine>(filterLines));
        }

        public void CreateFromLines(ITopoLineSetRead<TNode, TLine> srcLineSet, ITopoLineSetUpdate<TNode, TLine> destLineSet, List<TLine> lines)
        {
            if (srcLineSet == null || destLineSet == null)
                return;

            // Start and end keys go into a set, so a node shared by several lines is fetched once.
            HashSet<int> nodeNos = new HashSet<int>();

            foreach (TLine line in lines)
            {
                nodeNos.Add(line.Start);
                nodeNos.Add(line.End);
            }

            List<TNode> nodes = new List<TNode>();

            foreach (int no in nodeNos)
            {
                // Each key is looked up in the source and added exactly as returned.
                TNode node = srcLineSet.GetNode(no);

                nodes.Add(node);
            }

            // 添加节点和线段
            destLineSet.LoadFromStorage(nodes, lines);
        }

        #region split

        /// <summary>
        /// #注意 必须在投影为 设备坐标之后操作
        /// </summary>
        public bool SplitLines(ITopoLineSetUpdate<TNode, TLine> destLineSet, List<Point> splitPoints, double lineSearchRadius, double dupPointPrecsion)
        {
            if (destLineSet == null)
                return false;

            //# 解决点与线重合的问题

            foreach (Point pt in splitPoints)
            {
                // Points are handled one by one, in order. Each split sees the lines left by the
                // previous ones, and the method returns true whenever the set is not null.
                SplitOneLine(destLineSet, pt, lineSearchRadius, dupPointPrecsion);
            }

            return true;
        }

        public bool SplitOneLine(ITopoLineSetUpdate<TNode, TLine> destLineSet, Point splitPoint, double lineSearchRadius, double dupPointPrecsion)
        {
            if (destLineSet == null)
                return false;

            //# 用 SplitLine处理并缩短无用的节点和边
            double old = destLineSet.Precision;

            try
            {
                // The set's precision becomes dupPointPrecsion only for this split. The finally
                // block restores the old value even if the search or the split throws.
                destLineSet.Precision = dupPointPrecsion;

                TLine splitLine = this.FindNearestLineFromSet(destLineSet.LineSet, splitPoint, lineSearchRadius);

                // When no line lies within the search radius, nothing is split and the method
                // returns false.
                if (splitLine != null)
                {
                    // ClosestPointAdvance gives the Index and Ratio of the closest position on the
                    // line, and these are passed straight to SplitLine.
                    PointOnLine pos2 = Math2.ClosestPointAdvance(splitLine.Points, splitPoint);

                    return destLineSet.SplitLine(splitLine.No, pos2.Index, pos2.Ratio);
                }

            }
            finally
            {
                destLineSet.Precision = old;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Keys with no node in the source are skipped.
        /// </summary>
        public List<TNode> GetNodes(ITopoLineSetRead<TNode, TLine> srcLineSet, HashSet<int> nos)
        {
            List<TNode> filteredNodes = new List<TNode>();

            if (srcLineSet == null)
                return filteredNodes;

            foreach (int no in nos)
            {
                TNode node = srcLineSet.GetNode(no);

                if (node != null)
                    filteredNodes.Add(node);
            }

            return filteredNodes;
        }

        /// <summary>
        /// Keys with no line in the source are skipped.
        /// </summary>
        public List<TLine> GetLines(ITopoLineSetRead<TNode, TLine> srcLineSet, HashSet<int> nos)
        {
            List<TLine> filteredLines = new List<TLine>();

            if (srcLineSet == null)
                return filteredLines;

            foreach (int no in nos)
            {
                TLine line = srcLineSet.GetLine(no);

                if (line != null)
                    filteredLines.Add(line);
            }

            return filteredLines;
        }

        // # 基础代码，不依赖后端实现(内存 or 关系库）
        public bool FilterByNodeNos(ITopoLineSetRead<TNode, TLine> srcLineSet, ITopoLineSetUpdate<TNode, TLine> destLineSet, HashSet<int> nodeNos)
        {
            if (srcLineSet == null)
                return false;

            // 筛选节点
            List<TNode> filteredNodes = GetNodes(srcLineSet, nodeNos);

            // 筛选线段
            List<TLine> lines = srcLineSet.EnumLines();
            List<TLine> filteredLines = new List<TLine>();

            foreach (TLine line in lines)
            {
                // A line is kept when either of its ends is in nodeNos. CreateFromLines then
                // brings both end nodes, including one whose key is not in nodeNos.
                if (nodeNos.Contains(line.Start) || nodeNos.Contains(line.End))
                    filteredLines.Add(line);
            }

            CreateFromLines(srcLineSet, destLineSet, filteredLines);
            return true;
        }
    }
}
