/*
 * Encodes an int array as comma-terminated differences from the previous element, and decodes it
 * with running sums; [5, 7, 4] becomes "5,2,-3," and back.
 */
using System;
using System.Text;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 整数数组压缩
    /// </summary>
    public class IntArrayCompress
    {
        private const char SEPCHAR = ',';           // 分隔符

        /// <summary>
        /// 整数数组 -> 压缩字符串
        /// </summary>
        public static string ToString(int[] vals)
        {
            string str = "";
            if (vals.Length == 0)
            {
                return str;
            }

            int[] arr = new int[vals.Length];
            // Working on a copy leaves the caller's array unchanged.
            Array.Copy(vals, arr, vals.Length);
            // Running from the end means each subtraction uses the still-original previous value;
            // element 0 stays absolute.
            for (int i = arr.Length - 1; i > 0; i--)
            {
                arr[i] = arr[i] - arr[i-1];
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                // Every value, including the last, is followed by a comma, which FromString counts
                // on.
                sb.Append(arr[i].ToString() + SEPCHAR);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 压缩字符串 -> 整数数组
        /// </summary>
        public static int[] FromString(string str)
        {
            // 长度不够
            if (str == null || str == "")
            {
                // Null or empty input gives null, not an empty array.
                return null;
            }

            try
            {
                // 按分隔符拆分
                string[] datas = str.Split(SEPCHAR);

                // 分析出增量数组
                if (datas != null)
                {
                    // 数量，最后一个分隔符之后为空
                    int count = datas.Length - 1;

                    int[] deltas = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        deltas[i] = int.Parse(datas[i]);
                    }
                    // 反压缩增量
                    for (int i = 1; i < count; i++)
                    {
                        // Running sums restore the absolute values.
                        deltas[i] += deltas[i - 1];
                    }
                    return deltas;
                }
            }
            catch { }
            // Any parse failure lands here and also gives null.
            return null;
        }
    }
}
