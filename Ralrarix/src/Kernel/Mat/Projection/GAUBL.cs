namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 高斯/UTM 反算输入：平面坐标(公里，x 为北向)与分带宽度
    /// </summary>
    public struct GAUBL
    {
        public double x;
        public double y;
        public double zone_width;
    }
}
