/*
 * Plain value struct that holds the point and centre coordinates for a spherical azimuthal
 * projection as public fields.
 */
namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 球面方位投影输入：点的经纬度与投影中心的经纬度(度)
    /// </summary>
    public struct SphereBL
    {
        public double latitude;
        public double longitude;
        public double central_latitude;
        public double central_longitude;
    }
}
