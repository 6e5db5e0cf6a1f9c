/*
 * Converts points between geographic longitude, height and latitude and Earth-centred Cartesian
 * coordinates on a perfect sphere, one point or a whole array at a time. EarthToDeviceDouble holds
 * the forward formula, and the Point3 and array methods wrap it. DeviceToEarth inverts it and
 * returns longitude in (-180, 180] and latitude in [-90, 90], so a round trip gives back the input
 * up to rounding.
 */
using System;

namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 地理坐标与地心直角坐标("设备"坐标)互转，圆球半径 6378137 米，设备坐标单位为米
    /// 地理坐标按三维约定: X = 经度(度)，Y = 高程(米)，Z = 纬度(度)
    /// 设备坐标: Y 轴指向北极，X 轴指向经度 0，-Z 轴指向东经 90 度(右手系)
    /// </summary>
    public static class EarthTransform
    {
        private const double EarthRadius = 6378137.0;

        public static Point3 EarthToDeviceDouble(double x, double y, double z)
        {
            double lng = Math2.ToRadians(x);
            double lat = Math2.ToRadians(z);
            // Height is added to the radius, so height 0 lies on the sphere. Example: longitude
            // 90, latitude 0 and height 0 give about (0, 0, -6378137).
            double r = EarthRadius + y;
            double cosLat = Math.Cos(lat);
            return new Point3(r * cosLat * Math.Cos(lng),
                              r * Math.Sin(lat),
                              -r * cosLat * Math.Sin(lng));
        }

        public static Point3 EarthToDevice(Point3 point)
        {
            return EarthToDeviceDouble(point.X, point.Y, point.Z);
        }

        public static Point3[] EarthToDeviceArray(Point3[] points)
        {
            // Null input yields null, and an empty array yields an empty array.
            if (points == null)
                return null;
            var ret = new Point3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                ret[i] = EarthToDevice(points[i]);
            }
            return ret;
        }

        public static Point3 DeviceToEarth(Point3 point)
        {
            double r = Math.Sqrt(point.X * point.X + point.Y * point.Y + point.Z * point.Z);
            // 地心点没有方向，取经纬度 0
            if (r == 0)
                return new Point3(0, -EarthRadius, 0);
            double lat = Math.Asin(point.Y / r);
            // Negating Z undoes the sign used in the forward map, and Atan2 keeps all four
            // quadrants.
            double lng = Math.Atan2(-point.Z, point.X);
            return new Point3(Math2.ToDegrees(lng), r - EarthRadius, Math2.ToDegrees(lat));
        }

        public static Point3[] DeviceToEarthArray(Point3[] points)
        {
            if (points == null)
                return null;
            var ret = new Point3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                ret[i] = DeviceToEarth(points[i]);
            }
            return ret;
        }
    }
}
