/*
 * Adds a Clone extension method to Rect that forwards to RectHelper.Clone.
 */
using System.Windows;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 矩形扩展方法
    /// </summary>
    public static class RectExtensions
    {
        public static Rect Clone(this Rect rect)
        {
            return RectHelper.Clone(rect);
        }
    }
}
