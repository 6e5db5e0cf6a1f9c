namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 数值限定与插值
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Limits value to [min, max].
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// 线性插值: amount 0 gives a, 1 gives b.
        /// </summary>
        public static float Lerp(float a, float b, float amount)
        {
            return a + (b - a) * amount;
        }
    }
}
