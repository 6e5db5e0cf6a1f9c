/*
 * Mutable double-precision quaternion value type whose only operation is the Hamilton product.
 * That product is not commutative, so q1 * q2 generally differs from q2 * q1.
 */
namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// 双精度四元数 (X, Y, Z 为虚部，W 为实部)
    /// </summary>
    public struct Quaternion3d
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public Quaternion3d(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Hamilton 乘积 q1·q2
        /// </summary>
        public static Quaternion3d operator *(Quaternion3d q1, Quaternion3d q2)
        {
            // Example: i * j, that is (1,0,0,0) * (0,1,0,0), gives (0,0,1,0) = k, while j * i
            // gives (0,0,-1,0).
            return new Quaternion3d(
                q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y,
                q1.W * q2.Y - q1.X * q2.Z + q1.Y * q2.W + q1.Z * q2.X,
                q1.W * q2.Z + q1.X * q2.Y - q1.Y * q2.X + q1.Z * q2.W,
                q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z);
        }
    }
}
