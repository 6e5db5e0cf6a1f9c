using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Ext.MathLib.Interface;

namespace Ralrarix.Ext.MathLib
{
    /// <summary>
    /// Planar buffer outlines over ClipperLibUtil. Coordinates are plain plane units (EarthMath
    /// passes metres around its projection centre).
    /// </summary>
    public static class PolygonMath {
        // Same arc tolerance as ClipperLibUtil.Buffer: radius / 500.
        const int BufferDivCount = 500;

        /// <summary>
        /// Buffers a line (isClosed false) or a polygon (isClosed true) by radius and returns the
        /// outer ring, the result ring with the largest area. Nothing to buffer (see
        /// ClipperLibUtil.Buffer) gives an empty array.
        /// </summary>
        public static Point[] Buffer(Point[] points, double radius, bool isClosed, bool isRoundJoin, bool isRoundEnd) {
            var rings = ClipperLibUtil.Buffer(points, radius, isClosed, isRoundJoin, isRoundEnd);
            Point[] result = new Point[0];
            double maxArea = -1;
            foreach(var ring in rings) {
                double area = Math.Abs(CalcArea(ring));
                if(area > maxArea) {
                    maxArea = area;
                    result = ring;
                }
            }
            return result;
        }

        /// <summary>
        /// A counter-clockwise ring of the given radius around center, with the step count Clipper
        /// uses for round joins at the same arc tolerance (50 points). A radius of 0 or less gives
        /// an empty array, as Buffer does.
        /// </summary>
        public static Point[] BufferPoint(Point center, double radius) {
            if(radius <= 0) {
                return new Point[0];
            }
            int steps = (int)Math.Round(Math.PI / Math.Acos(1.0 - 1.0 / BufferDivCount));
            var result = new List<Point>();
            for(int i = 0; i < steps; i++) {
                double angle = Math.PI * 2 * i / steps;
                result.Add(new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)));
            }
            return result.ToArray();
        }

        // Shoelace area, positive for counter-clockwise rings.
        private static double CalcArea(Point[] ring) {
            double area = 0;
            for(int i = 0, j = ring.Length - 1; i < ring.Length; j = i++) {
                area += (ring[j].X * ring[i].Y) - (ring[i].X * ring[j].Y);
            }
            return area * 0.5;
        }
    }
}
