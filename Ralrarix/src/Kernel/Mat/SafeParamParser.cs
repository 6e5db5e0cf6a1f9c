namespace Ralrarix.Kernel.Mat
{
    /// <summary>
    /// ParamEvaluater的参数转换
    /// <remarks>
    /// 原实现不可得,它检查什么也不知道。这里只守住调用方的约定:
    /// Parse4/Parse3之后p0、p1与传入值相同(002 QuadTreeStorage.ReadNode读回的层号必须等于WriteNode写入时的层号);
    /// Parse10/Parse20不解码任何隐藏字符串,返回null。
    /// </remarks>
    /// </summary>
    public static class SafeParamParser
    {
        /// <summary>
        /// p0、p1原样返回
        /// </summary>
        public static void Parse4(ref double p0, ref double p1, double p2, double p3)
        {
        }

        /// <summary>
        /// p0、p1原样返回
        /// </summary>
        public static void Parse3(ref double p0, ref double p1, double p2)
        {
        }

        /// <summary>
        /// 不解码,返回null
        /// </summary>
        public static byte[] Parse10(string p0, double p1)
        {
            return null;
        }

        /// <summary>
        /// 不解码,返回null
        /// </summary>
        public static string Parse20(string p0, double p1)
        {
            return null;
        }
    }
}
