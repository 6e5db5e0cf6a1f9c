namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 平面 Normal·x + D = 0
    /// </summary>
    public struct Plane3d
    {
        public Vector3d Normal;
        public double D;
    }
}
