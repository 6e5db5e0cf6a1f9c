/*
 * Numeric utilities: lenient string parsing that falls back to 0, rounding to a fixed number of
 * decimal places, degree/minute/second conversion, range clamping, power-of-two rounding and
 * byte-to-megabyte conversion. The methods are independent of one another; RestrictPrecision takes
 * its integer part from SystemHelper.ToInt.
 */
using System;

namespace Ralrarix.Kernel.Helper
{
    public class NumberHelper
    {
        #region 常量

        /// <summary>
        /// Equals 1/1048576, so 1048576 bytes give 1.0.
        /// </summary>
        private const double KbToMbRatio = (1.0 / 1024) / 1024; // bytes -> Mb
        #endregion

        #region 方法

        /// <summary>
        /// 将字符串转为0或正整数
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>0或正整数</returns>
        public static int ToInt(string str)
        {
            int resNumber;
            // TryParse sets the out value to 0 on failure, so null, empty, non-numeric or
            // out-of-range text all yield 0.
            int.TryParse(str, out resNumber);

            return resNumber;
        }

        /// <summary>
        /// 将字符串转为0或双精度浮点数
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>0或双精度浮点数</returns>
        public static double ToDouble(string str)
        {
            double resNumber;
            // The same fallback to 0 applies; parsing follows the current culture's decimal
            // separator.
            double.TryParse(str, out resNumber);

            return resNumber;
        }

        /// <summary>
        /// 限制小数点后位数
        /// </summary>
        /// <param name="val">数值</param>
        /// <param name="precisionCount">小数点后位数</param>
        /// <returns>限制小数点后位数后的数值</returns>
        public static double RestrictPrecision(double val, int precisionCount = 3)
        {
            // Places are clamped to the range 0 to 8. After the increment the scaling factor is at
            // most 10^9, which still fits in an int.
            if (precisionCount < 0)
            {
                precisionCount = 0;
            }

            if (precisionCount > 8)
            {
                precisionCount = 8;
            }

            var intPart = SystemHelper.ToInt(val); // 整数部分
            val -= intPart; // 该行要用到整数部分，往下就是小数部分了

            precisionCount++;

            // 下面多出1位用于四舍五入，例如以3为精度，计算前应该是4。
            var scalingFactor = 1;
            for (var iii = 0; iii < precisionCount; iii++)
            {
                scalingFactor *= 10;
            }

            // 将小数部分放大, 例如对999.76483，该行取得7648
            var fraction = (int) (val * scalingFactor);

            // 有2步，第一步+5(负数-5)相当与四舍五入，第二步去掉多出的1位后再乘回10。
            fraction = (SystemHelper.ToInt((fraction + Math.Sign(fraction) * 5) / 10))*10;

            // Trace for 999.76483 with 3 places: the fraction 0.76483 is scaled by 10^4 to 7648.
            // (7648+5)/10 is 765 by integer division, and times 10 gives 7650. Then 999 +
            // 7650/10000 gives 999.765. Negative values round away from zero, because the sign of
            // fraction chooses +5 or -5.
            return intPart + ((double)fraction) / scalingFactor;
        }

        /// <summary>
        /// 将度分秒角度值转换为double值
        /// </summary>
        /// <param name="du">度数</param>
        /// <param name="fen">分数</param>
        /// <param name="miao">秒数</param>
        /// <returns>double值</returns>
        public static double DegreeToDecimal(double du, double fen, double miao)
        {
            return du + fen / 60 + miao / 3600;
        }

        /// <summary>
        /// 将double值转换为度分秒角度值
        /// </summary>
        /// <param name="value">double值</param>
        /// <param name="degree">转换后度数</param>
        /// <param name="minute">转换后分数</param>
        /// <param name="second">转换后秒数</param>
        public static void DecimalToDegree(double value, out int degree, out int minute, out double second)
        {
            // The casts truncate toward zero, so a negative value gives a negative degree, minute
            // and second alike. For 30.5125: degree is 30; 0.5125*60 = 30.75 gives minute 30; and
            // 0.75*60 gives second 45, up to floating-point error.
            degree = (int) value;
            minute = (int) ((value - degree)*60);
            second = ((value - degree)*60 - minute)*60;
        }

        /// <summary>
        /// 限定数值范围
        /// </summary>
        /// <typeparam name="T">数值类型</typeparam>
        /// <param name="val">被限定数值</param>
        /// <param name="min">下限</param>
        /// <param name="max">上限</param>
        /// <returns>限定后数值</returns>
        public static T VerifyRange<T>(T val, T min, T max) where T : IComparable<T>
        {
            // max is tested before min, so if min exceeds max the result is min.
            if (val.CompareTo(max) > 0)
            {
                val = max;
            }

            if (val.CompareTo(min) < 0)
            {
                val = min;
            }

            return val;
        }

        /// <summary>
        /// 计算最相近的2的整数幂
        /// </summary>
        /// <param name="num">输入数值</param>
        /// <returns>最相近的2的整数幂</returns>
        public static UInt32 ToPowerOfTwo(UInt32 num)
        {
            // Returns the smallest power of two not below num: 5 gives 8, 8 gives 8, and 0 or 1
            // give 1. For num above 2^31 the final shift wraps to 0, and 0 is returned.
            UInt32 resNumber = 1;

            for (int iii = 0; iii < 32; iii++)
            {
                if (resNumber >= num)
                {
                    break;
                }

                resNumber = resNumber << 1;
            }

            return resNumber;
        }

        /// <summary>
        /// Bytes -> Mb
        /// </summary>
        /// <param name="bytes">bytes</param>
        /// <returns>Mb</returns>
        public static double BytesToMb(long bytes)
        {
            return bytes * KbToMbRatio;
        }
        #endregion
    }
}
