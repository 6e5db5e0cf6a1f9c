/*
 * Extension-method wrappers that forward to ConvertHelper and MemoryHelper, so their null and
 * parse-failure behaviour is whatever those helpers do.
 */
namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 转换扩展方法
    /// </summary>
    public static class ConvertExtensions
    {
        /// <summary>
        /// 转成字符串，null返回空串
        /// </summary>
        public static string ToSafeString(this object val)
        {
            return ConvertHelper.ToSafeString(val);
        }

        /// <summary>
        /// 转成整数，无法解析时返回0
        /// </summary>
        public static int ToInt(this string str)
        {
            return ConvertHelper.ToInt(str);
        }

        /// <summary>
        /// 浅拷贝数组，null或空数组返回null
        /// </summary>
        public static T[] CloneArray<T>(this T[] srcArray)
        {
            return MemoryHelper.CloneArray(srcArray);
        }
    }
}
