/*
 * One queued input event that holds either a mouse message or a key message. The constructor is
 * private, so it is built only through CreateMouse or CreateKey. Mouse messages have KeyCode 0 and
 * a MouseMsg type; key messages have MouseMsg None. Both record the modifier keys held at
 * creation, and fall back to none when the WPF keyboard assembly cannot be loaded.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Ralrarix.Kernel.UI.Oper
{
    /// <summary>
    /// 消息队列中的一条输入消息（鼠标或键盘）
    /// </summary>
    public class OperMessageCommon
    {
        /// <summary>
        /// 鼠标消息类型，键盘消息为None
        /// </summary>
        public OperMouseMsgType MouseMsg { get; private set; }
        /// <summary>
        /// 鼠标位置
        /// </summary>
        public Point Point { get; set; }
        /// <summary>
        /// 设备坐标下的鼠标位置，同Point
        /// </summary>
        public Point PointDevice
        {
            get { return Point; }
        }
        /// <summary>
        /// 消息产生时是否有按键按下
        /// </summary>
        public bool HasButtonDown { get; set; }
        /// <summary>
        /// 鼠标参数（滚轮为滚动量）
        /// </summary>
        public int MouseParam { get; private set; }

        /// <summary>
        /// 键值，大于0时为键盘消息
        /// </summary>
        public int KeyCode { get; private set; }
        /// <summary>
        /// 是否按下（否则为抬起）
        /// </summary>
        public bool IsKeyDown { get; private set; }
        /// <summary>
        /// 键盘参数
        /// </summary>
        public int KeyParam { get; private set; }
        /// <summary>
        /// 消息产生时按下的Ctrl/Shift/Alt等
        /// </summary>
        public ModifierKeys KeyModifiers { get; private set; }

        private OperMessageCommon()
        {
        }

        /// <summary>
        /// nFlags is stored as MouseParam, while IsKeyDown and KeyParam keep their defaults of
        /// false and 0; HasButtonDown is left for the caller to set.
        /// </summary>
        public static OperMessageCommon CreateMouse(OperMouseMsgType msgType, int nFlags, Point pt)
        {
            OperMessageCommon message = new OperMessageCommon();
            message.MouseMsg = msgType;
            message.MouseParam = nFlags;
            message.Point = pt;
            message.KeyCode = 0;
            message.KeyModifiers = CurrentModifiers();
            return message;
        }

        /// <summary>
        /// For key messages, Point stays at its default (0,0) and MouseParam stays at 0.
        /// </summary>
        public static OperMessageCommon CreateKey(bool isKeyDown, int keyCode, int keyParam)
        {
            OperMessageCommon message = new OperMessageCommon();
            message.MouseMsg = OperMouseMsgType.None;
            message.IsKeyDown = isKeyDown;
            message.KeyCode = keyCode;
            message.KeyParam = keyParam;
            message.KeyModifiers = CurrentModifiers();
            return message;
        }

        private static ModifierKeys CurrentModifiers()
        {
            try
            {
                return ReadKeyboardModifiers();
            }
            catch (FileNotFoundException)
            {
                // 没有PresentationCore(Mono)时读不到键盘状态
                return ModifierKeys.None;
            }
        }

        /// <summary>
        /// NoInlining keeps the Keyboard reference in its own method, so PresentationCore is
        /// resolved only when this method is compiled. The FileNotFoundException is then thrown
        /// inside the try block of CurrentModifiers, not when CurrentModifiers itself is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ModifierKeys ReadKeyboardModifiers()
        {
            return Keyboard.Modifiers;
        }
    }
}
