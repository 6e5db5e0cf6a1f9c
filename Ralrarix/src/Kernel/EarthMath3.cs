/*
 * Wraps Math3 routines for points given in earth coordinates. Each method converts its inputs to
 * device space with EarthTransform, measures there, and converts any returned points back to earth
 * coordinates. The distances, lengths and areas it returns are therefore in device-space units and
 * are not recomputed on the sphere.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Ralrarix.Kernel
{
    public class EarthMath3
    {
        public static double DistancePL2(Point3 point, Point3[] points, out Point3 distPoint)
        {
            // Reassigning the parameters changes only local variables, so the caller's variables
            // still refer to the earth-coordinate inputs.
            point = Ralrarix.Kernel.Mat.EarthTransform.EarthToDevice(point);
            points = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceArray(points);
            var ret = Math3.DistancePL2(point, points, out distPoint);

            // The nearest point is found in device space and must be converted back before the
            // caller receives it.
            distPoint = Ralrarix.Kernel.Mat.EarthTransform.DeviceToEarth(distPoint);
            return ret;
        }

        public static double DistancePL(Point3 point, Point3[] points)
        {
            Point3 ptResult;
            return DistancePL2(point, points, out ptResult);
        }

        public static double DistanceLL2(Point3[] points1, Point3[] points2, out List<Point3> distLinePoints)
        {
            points1 = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceArray(points1);
            points2 = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceArray(points2);
            double ret = Math3.DistanceLL2(points1, points2, out distLinePoints);

            // DeviceToEarthArray takes an array, so the list is copied to an array and the result
            // is wrapped in a new list.
            distLinePoints = new List<Point3>(Ralrarix.Kernel.Mat.EarthTransform.DeviceToEarthArray(distLinePoints.ToArray()));
            return ret;
        }

        public static double DistanceLL(Point3[] points1, Point3[] points2)
        {
            // DistanceLL2 has no such check and passes its inputs straight to the transform.
            if (points1 == null || points2 == null)
                return 0;
            List<Point3> distPoints;
            return DistanceLL2(points1, points2, out distPoints);
        }

        public static double Distance(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Point3 ptTemp = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceDouble(x1, y1, z1);
            Point3 pt2 = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceDouble(x2, y2, z2);
            return Point3.Distance(ptTemp, pt2);
        }

        public static double DistancePP(Point3 pt1, Point3 pt2)
        {
            return Distance(pt1.X, pt1.Y, pt1.Z, pt2.X, pt2.Y, pt2.Z);
        }

        public static double CalcLength(Point3[] points)
        {
            if (points == null)
                return 0;
            // Null returns 0 before the transform is reached. Other input is measured in device
            // space, like Area below.
            points = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceArray(points);
            return Math3.CalcLength(points);
        }

        public static double Area(Point3[] triPoints)
        {
            if (triPoints == null)
                return 0;
            triPoints = Ralrarix.Kernel.Mat.EarthTransform.EarthToDeviceArray(triPoints);
            return Math3.Area(triPoints);
        }
    }
}
