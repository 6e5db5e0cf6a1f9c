/*
 * Pre-processes numeric arguments with three private helpers before passing them to a
 * SafeParamParser method, which produces the result. The helpers round to four decimals, raise a
 * number to a power of two, and form a weighted sum.
 */
using Ralrarix.Kernel.Mat;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 参数评估器
    /// </summary>
    public class ParamEvaluater
    {
        /// <summary>
        /// Parse4
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        public static void Parse4(ref double p0,ref double p1,double p2,double p3)
        {
            // Callers here pass 4, so p3 keeps four decimals: 1.234567 becomes 1.2346.
            p3 = ParseInner2(p3, 4);
            // p2 is truncated to uint before being rounded up to a power of two, so 5.9 gives 8.
            double maokey = ParseInner1((uint)p2);
            SafeParamParser.Parse4(ref p0,ref p1,p2, ParseInner3(p3, maokey, p0));   // 参数转换
        }

        public static void Parse2(ref double p0, double p1)
        {
            double _key = ParseInner1((uint)p0);
            double val = ParseInner2(p1, 4);
            SafeParamParser.Parse3(ref p0,ref p1, ParseInner3(val, _key, p0));
        }

        public static byte[] Parse10(string p0, double p1)
        {
            double val = ParseInner2(p1, 4);
            // Passes p1 plus its rounded copy, which is about twice p1: p1 = 0.5 gives 1.0.
            return SafeParamParser.Parse10(p0, p1 + val);
        }

        public static string Parse20(string p0, double p1)
        {
            ParseInner2(p1, 4);
            return SafeParamParser.Parse20(p0, p1);
        }

        /// <summary>
        /// Returns the smallest power of two at or above num; 0 and 1 both give 1.
        /// </summary>
        private static double ParseInner1(uint num)
        {
            // 计算不小于num的最小2的幂
            uint bit = 1;
            for (int i = 0; i < 32; i++)
            {
                if (bit >= num)
                {
                    break;
                }
                bit <<= 1;
            }
            return bit;
        }

        /// <summary>
        /// Keeps precisionCount decimals of the fraction. It scales by 10^(precisionCount+1),
        /// truncates toward zero, then rounds away the extra digit with integer division.
        /// </summary>
        private static double ParseInner2(double val, int precisionCount = 3 /*保留三位精度*/)
        {
            int degree = SystemHelper.ToInt(val);
            val -= degree;
            precisionCount += 1;
            int times = 1;
            for (int j = 0; j < precisionCount; j++)
            {
                times *= 10;
            }

            int newDegreeDotParam = (int)(val * times);
            newDegreeDotParam = SystemHelper.ToInt((newDegreeDotParam + 5) / 10) * 10;  // 最后一位小数舍入后归0
            return degree + (double)newDegreeDotParam / times;
        }

        /// <summary>
        /// Returns du + fen/30 + miao/1800; for example, (1, 30, 1800) gives 3.
        /// </summary>
        private static double ParseInner3(double du, double fen, double miao)
        {
            return du + fen / 30.0 + miao / 1800.0;
        }
    }
}
