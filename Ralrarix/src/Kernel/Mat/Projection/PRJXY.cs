/*
 * Plain value struct that returns projection output as public fields; the meaning of m, n, p and w
 * comes from the code that fills them.
 */
namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 投影结果平面坐标(公里)，x 为北向坐标，y 为东向坐标
    /// </summary>
    public struct PRJXY
    {
        public double x;
        public double y;
        public double m;
        public double n;
        public double p;
        public double w;
    }
}
