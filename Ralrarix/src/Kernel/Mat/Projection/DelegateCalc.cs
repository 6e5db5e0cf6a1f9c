namespace Ralrarix.Kernel.Mat.Projection
{
    /// <summary>
    /// 由天顶距 Z(弧度) 求投影面上的极距 p
    /// </summary>
    internal delegate double DelegateCalcP(double radius, double Z);

    /// <summary>
    /// 由投影面上的极距 p 求天顶距 Z(弧度)
    /// </summary>
    internal delegate double DelegateCalcZ(double radius, double p);
}
