/*
 * Handles polylines in both the POLYLINE-plus-VERTEX form and, through DxfLwPolyline, the
 * lightweight form. Vertexes and Bulges are parallel lists filled in reading order, and bit 1 of
 * Flags marks a closed outline. Importer calls AddVertex for each VERTEX that follows a POLYLINE.
 * GetGeometry walks the edges and replaces every edge with a non-zero bulge by intermediate arc
 * points.
 */
using System.Collections.Generic;
using System.Windows;

using Ralrarix.Kernel;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// POLYLINE图元与其后的VERTEX
    /// 凸度（42组码）不为0的边按圆弧生成点
    /// </summary>
    public class DxfPolyline : DxfEntity
    {
        /// <summary>
        /// Bulges[i] belongs to the edge from Vertexes[i] to the next vertex; GetGeometry indexes
        /// both lists together, so they must keep the same length.
        /// </summary>
        public List<Point> Vertexes = new List<Point>();
        public List<double> Bulges = new List<double>();
        /// <summary>
        /// 70组码，第1位表示闭合
        /// </summary>
        public int Flags;

        internal override void ReadGroup(int code, string value)
        {
            // POLYLINE头中的10/20是无用的占位点，顶点来自其后的VERTEX
            if (code == 70)
                Flags = ToInt(value);
            else
                base.ReadGroup(code, value);
        }

        /// <summary>
        /// POLYLINE的一个VERTEX
        /// </summary>
        internal void AddVertex(DxfPolylineVertex vertex)
        {
            Vertexes.Add(new Point(vertex.X, vertex.Y));
            Bulges.Add(vertex.Bulge);
        }

        public bool IsClosed
        {
            get { return (Flags & 1) != 0; }
        }

        public override Geometry GetGeometry()
        {
            if (Vertexes.Count < 2)
                return null;

            List<Point> points = new List<Point>();
            // A closed polyline has one extra edge, from the last vertex back to the first,
            // reached through the modulo below: 4 vertices give 4 edges when closed and 3 when
            // open.
            int segCount = IsClosed ? Vertexes.Count : Vertexes.Count - 1;
            // Only the first vertex is added up front; each edge then adds its arc interior and
            // its end point, so shared vertices appear once. A closed outline therefore ends with
            // the first vertex repeated.
            points.Add(Vertexes[0]);
            for (int i = 0; i < segCount; i++)
            {
                Point p1 = Vertexes[i];
                Point p2 = Vertexes[(i + 1) % Vertexes.Count];
                if (Bulges[i] != 0)
                {
                    List<Point> arc = DxfUtil.GenerateRoundCorner(p1.X, p1.Y, p2.X, p2.Y, Bulges[i]);
                    // 圆弧点可能从终点开始，按边的方向排列
                    if (arc.Count > 0 && Math2.DistancePP(arc[0], p1) > Math2.DistancePP(arc[0], p2))
                        arc.Reverse();
                    // The arc's first and last points are skipped because p1 is already in the
                    // list and p2 is added right after.
                    for (int j = 1; j < arc.Count - 1; j++)
                        points.Add(arc[j]);
                }
                points.Add(p2);
            }

            // The result is a line geometry whether or not the polyline is closed.
            return Geometry.CreateFromPointArray(GeoType.GEO_LINE, points.ToArray());
        }
    }

    /// <summary>
    /// POLYLINE的VERTEX图元，只在读取时使用
    /// </summary>
    public class DxfPolylineVertex : DxfEntity
    {
        /// <summary>
        /// Holds one VERTEX's position and bulge until Importer copies them into the current
        /// polyline; the vertex object itself is not kept in the entity list.
        /// </summary>
        public double X;
        public double Y;
        public double Bulge;

        internal override void ReadGroup(int code, string value)
        {
            switch (code)
            {
                case 10: X = ToDouble(value); break;
                case 20: Y = ToDouble(value); break;
                case 42: Bulge = ToDouble(value); break;
                default: base.ReadGroup(code, value); break;
            }
        }

        public override Geometry GetGeometry()
        {
            return null;
        }
    }
}
