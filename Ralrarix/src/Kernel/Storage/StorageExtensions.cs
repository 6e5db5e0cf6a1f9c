/*
 * Exposes StorageHelper.ToValidDir as a string extension method, so a directory can be normalised
 * with dir.ToValidDir().
 */
namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 存储扩展方法
    /// </summary>
    public static class StorageExtensions
    {
        /// <summary>
        /// 目录末尾补上分隔符'\\'
        /// </summary>
        public static string ToValidDir(this string dir)
        {
            return StorageHelper.ToValidDir(dir);
        }
    }
}
