/*
 * Shifts a latitude/longitude pair by an offset from two fixed trigonometric polynomials, only for
 * points inside a rectangle around China; points outside it are returned unchanged. Transform
 * evaluates the polynomials in metres, relative to 105°E, 35°N. It then converts the metre offsets
 * to degrees using the curvature radii of the ellipsoid described by a and ee.
 */
using System.Windows;

namespace Ralrarix.Kernel.Helper
{
    internal class TileCoordTransformHelper
    {
        /// <summary>
        /// Ellipsoid semi-major axis, in metres.
        /// </summary>
        private const double a = 6378245.0d;

        /// <summary>
        /// Squared eccentricity of that ellipsoid.
        /// </summary>
        private const double ee = 0.00669342162296594323;

        /// <summary>
        /// The returned Point holds latitude in X and longitude in Y, the reverse of the usual
        /// x-is-longitude order.
        /// </summary>
        public static Point Transform(double wgLat, double wgLng)
        {
            if (isOutOfChina(wgLat, wgLng))
            {
                return new Point(wgLat, wgLng);
            }

            double dLat = transformLat(wgLng - 105.0d, wgLat - 35.0d);
            double dLng = transformLng(wgLng - 105.0d, wgLat - 35.0d);
            double radiusLat = wgLat / 180.0d * System.Math.PI;

            double magic = System.Math.Sin(radiusLat);
            magic = 1 - ee * magic * magic;
            double sqrtMagic = System.Math.Sqrt(magic);
            // magic is 1 - ee·sin²(lat), and a(1-ee)/magic^1.5 is the meridian radius of
            // curvature. Dividing the metre offset by it gives radians, and the factor 180/π turns
            // them into degrees.
            dLat = (dLat * 180.0d) / ((a * (1 - ee)) / (magic * sqrtMagic) * System.Math.PI);
            // Longitude uses the prime-vertical radius a/√magic times cos(lat), which is the
            // radius of the parallel at this latitude.
            dLng = (dLng * 180.0d) / (a / sqrtMagic * System.Math.Cos(radiusLat) * System.Math.PI);

            double mgLat = wgLat + dLat;
            double mgLon = wgLng + dLng;

            return new Point(mgLat, mgLon);
        }

        private static bool isOutOfChina(double lat, double lng)
        {
            // The test is a plain rectangle from 72.004 to 137.8347°E and 0.8293 to 55.8271°N;
            // points exactly on a bound count as inside.
            if (lng < 72.004 || lng > 137.8347)
                return true;
            if (lat < 0.8293 || lat > 55.8271)
                return true;
            return false;
        }

        private static double transformLat(double x, double y)
        {
            double ret = -100.0d + 2.0d * x + 3.0d * y + 0.2d * y * y + 0.1d * x * y
                + 0.2d * System.Math.Sqrt(System.Math.Abs(x));
            ret += (20.0d * System.Math.Sin(6.0d * x * System.Math.PI) + 20.0d * System.Math.Sin(2.0d * x * System.Math.PI)) * 2.0d / 3.0d;
            ret += (20.0d * System.Math.Sin(y * System.Math.PI) + 40.0d * System.Math.Sin(y / 3.0d * System.Math.PI)) * 2.0d / 3.0d;
            ret += (160.0d * System.Math.Sin(y / 12.0d * System.Math.PI) + 320 * System.Math.Sin(y * System.Math.PI / 30.0d)) * 2.0d / 3.0d;
            return ret;
        }

        private static double transformLng(double x, double y)
        {
            double ret = 300.0d + x + 2.0d * y + 0.1d * x * x + 0.1d * x * y + 0.1d * System.Math.Sqrt(System.Math.Abs(x));
            ret += (20.0d * System.Math.Sin(6.0d * x * System.Math.PI) + 20.0d * System.Math.Sin(2.0d * x * System.Math.PI)) * 2.0d / 3.0d;
            ret += (20.0d * System.Math.Sin(x * System.Math.PI) + 40.0d * System.Math.Sin(x / 3.0d * System.Math.PI)) * 2.0d / 3.0d;
            ret += (150.0d * System.Math.Sin(x / 12.0d * System.Math.PI) + 300.0d * System.Math.Sin(x / 30.0d * System.Math.PI)) * 2.0d / 3.0d;
            return ret;
        }
    }
}
