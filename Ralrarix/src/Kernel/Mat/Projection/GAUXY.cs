/*
 * Plain value struct that bundles the inputs of a Gauss or UTM forward projection as public
 * fields.
 */
namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 高斯/UTM 正算输入：中央经线、经纬度(度)与分带宽度
    /// </summary>
    public struct GAUXY
    {
        public double central_longitude;
        public double longitude;
        public double latitude;
        public double zone_width;
    }
}
