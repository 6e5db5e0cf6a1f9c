/*
 * Holds the three edge lengths of a box along X, Y and Z, filled in by the constructor.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 三维尺寸(长方体包容盒的三个边长)
    /// </summary>
    public struct Size3
    {
        public double X;
        public double Y;
        public double Z;

        public Size3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
