/*
 * Contract that turns one float value into a WPF Color.
 */
namespace Ralrarix.Kernel
{
    /// <summary>
    /// 数值到颜色的映射
    /// </summary>
    public interface IColorMapping
    {
        System.Windows.Media.Color ToColor(float value);
    }
}
