namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 反算结果地理坐标(度)，B 为纬度，L 为经度
    /// </summary>
    public struct PRJBL
    {
        public double B;
        public double L;
    }
}
