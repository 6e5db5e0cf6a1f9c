/*
 * Holds a pair of floats, mostly texture coordinates; Zero builds a fresh (0,0) on every call.
 */
namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 二维单精度向量，多用于纹理坐标(U=X, V=Y)。
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// (0,0)
        /// </summary>
        public static Vector2 Zero
        {
            get { return new Vector2(0f, 0f); }
        }
    }
}
