/*
 * Converts arrays of 3D points between earth coordinates and device coordinates, in both
 * directions.
 */
namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 三维坐标系：地理坐标与设备坐标的点集互转
    /// </summary>
    public interface ICoordSystem3
    {
        Point3[] EarthToDevicePoints(Point3[] points);

        Point3[] DeviceToEarthPoints(Point3[] points);
    }
}
