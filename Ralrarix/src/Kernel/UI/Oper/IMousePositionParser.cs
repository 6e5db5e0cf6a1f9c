/*
 * Lets a component decide how a point is taken from a WPF mouse event.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralrarix.Kernel.UI.Oper
{
    /// <summary>
    /// 自定义鼠标消息的位置（默认为相对容器的位置）
    /// </summary>
    public interface IMousePositionParser
    {
        Point GetMousePosition(MouseEventArgs e);
    }
}
