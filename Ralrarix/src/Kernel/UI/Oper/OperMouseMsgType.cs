/*
 * Kinds of mouse message; None is 0, so a default value marks a keyboard message.
 */
namespace Ralrarix.Kernel.UI.Oper
{
    /// <summary>
    /// 鼠标消息类型，键盘消息为None
    /// </summary>
    public enum OperMouseMsgType
    {
        None = 0,
        LButtonDown,
        LButtonUp,
        LButtonDblClick,
        RButtonDown,
        RButtonUp,
        RButtonDblClick,
        MouseMove,
        MouseWheel
    }
}
