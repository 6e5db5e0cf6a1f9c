/*
 * A key event handed to an operation: the key code, press or release, the modifier keys and an
 * extra parameter, all set only in the constructor.
 */
using System.Windows.Input;

namespace Ralrarix.Kernel.UI.Oper
{
    /// <summary>
    /// 交给操作(OnKeyDown/OnKeyUp)的键盘消息
    /// </summary>
    public class OperKeyMessage
    {
        public int KeyCode { get; private set; }
        public bool IsKeyDown { get; private set; }
        public ModifierKeys KeyModifiers { get; private set; }
        public int KeyParam { get; private set; }

        public OperKeyMessage(int keyCode, bool isKeyDown, ModifierKeys keyModifiers, int keyParam)
        {
            KeyCode = keyCode;
            IsKeyDown = isKeyDown;
            KeyModifiers = keyModifiers;
            KeyParam = keyParam;
        }
    }
}
