namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 球面极坐标：z 为天顶距，a 为方位角(度)
    /// </summary>
    public struct SphereZA
    {
        public double z;
        public double a;
    }
}
