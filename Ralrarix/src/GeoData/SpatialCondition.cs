/*
 * SpatialCondition describes a spatial filter as a rectangle, a point list, or a center with a
 * radius. Each factory sets only its own fields and leaves the rest at their defaults.
 */
using System.Collections.Generic;
using System.Windows;

namespace Ralrarix.GeoData
{
    public class SpatialCondition
    {
        public Rect Rect;
        public List<Point> Points = new List<Point>();
        public double Radius;

        public static SpatialCondition CreateFromRect(Rect rect)
        {
            return new SpatialCondition()
            {
                Rect = rect,
            };
        }

        /// <summary>
        /// The points are copied into a new list, and a null array throws.
        /// </summary>
        public static SpatialCondition CreateFromPoints(Point[] points)
        { 
            return new SpatialCondition()
            {
                Points = new List<Point>(points),
            };
        }

        /// <summary>
        /// The center is stored as the only element of Points.
        /// </summary>
        public static SpatialCondition CreateFromRadius(Point center,double radius)
        {
            return new SpatialCondition()
            {
                Radius = radius,
                Points=
                {
                    center
                }
            };
        }
    }
}
