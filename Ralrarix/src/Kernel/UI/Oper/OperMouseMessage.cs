/*
 * A mouse event handed to an operation, carrying the logical point, the device point, the modifier
 * keys and the mouse parameter, all set only in the constructor.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralrarix.Kernel.UI.Oper
{
    /// <summary>
    /// 交给操作(OnLButtonDown等)的鼠标消息
    /// </summary>
    public class OperMouseMessage
    {
        public Point Point { get; private set; }
        public Point PointDevice { get; private set; }
        public ModifierKeys KeyModifiers { get; private set; }
        public int MouseParam { get; private set; }

        public OperMouseMessage(Point point, Point pointDevice, ModifierKeys keyModifiers, int mouseParam)
        {
            Point = point;
            PointDevice = pointDevice;
            KeyModifiers = keyModifiers;
            MouseParam = mouseParam;
        }
    }
}
