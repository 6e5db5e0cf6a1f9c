/*
 * Turns WPF keyboard and mouse events raised on a container element into entries on the message
 * queue inherited from MessageQueueBase. AttatchUI stores the elements and subscribes the
 * handlers. Each handler then pushes a key message, or a mouse message whose point comes from
 * MousePositionParser when one is set and otherwise is taken relative to the container.
 * Right-button presses are also marked handled, so the event is consumed here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralrarix.Kernel.UI.Oper
{
    public class MessageQueue : MessageQueueBase
    {
        /// <summary>
        /// 主控
        /// </summary>
        private UIElement _containerUI = null;
        private Control _mainControl = null;
        public IMousePositionParser MousePositionParser;
        /// <summary>
        /// Each call subscribes the handlers again and does not remove earlier ones; a null
        /// containerUI leaves the queue with no event source.
        /// </summary>
        public void AttatchUI(Control mainControl, UIElement containerUI)
        {
            this._mainControl = mainControl;
            this._containerUI = containerUI;
            RegisterMessageHandlers();
        }

        private void RegisterMessageHandlers()
        {
            if (_containerUI == null)
            {
                return;
            }

            _containerUI.KeyDown += new KeyEventHandler(OnKeyDown);
            _containerUI.KeyUp += new KeyEventHandler(OnKeyUp);
            _containerUI.MouseMove += new MouseEventHandler(OnMouseMove);
            _containerUI.MouseLeftButtonDown += (OnMouseLeftButtonDown);
            _containerUI.MouseLeftButtonUp += (OnMouseLeftButtonUp);
            _containerUI.MouseRightButtonDown += (OnMouseRightButtonDown);
            _containerUI.MouseRightButtonUp += (OnMouseRightButtonUp);
            _containerUI.MouseWheel += (OnMouseWheel);
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Key messages carry no extra parameter, so uKeyParam is always 0 from this class.
            this.PushKeyMessage(true, e.Key, 0U);
        }

        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            this.PushKeyMessage(false, e.Key, 0U);
        }

        private void PushMouseMessage(OperMouseMsgType msgType, int nFlags, MouseEventArgs e)
        {
            this.PushMouseMessage(msgType, nFlags, GetMousePosition(e));
        }

        /// <summary>
        /// A set MousePositionParser takes over entirely, and the container is not consulted.
        /// </summary>
        private Point GetMousePosition(MouseEventArgs e)
        {
            if (MousePositionParser != null)
            {
                return MousePositionParser.GetMousePosition(e);
            }

            return (e.GetPosition(this._containerUI));
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click pushes only LButtonDblClick, not an LButtonDown as well.
            if (MouseButtonHelper.IsDoubleClick(sender, e))
            {
                this.PushMouseMessage(OperMouseMsgType.LButtonDblClick, 0, e);
                return;
            }
            this.PushMouseMessage(OperMouseMsgType.LButtonDown, 0, e);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.PushMouseMessage(OperMouseMsgType.LButtonUp, 0, e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            this.PushMouseMessage(OperMouseMsgType.MouseMove, 0, e);
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Events already handled elsewhere are ignored, and Handled is set after pushing so
            // later routed-event listeners see it as consumed; the left-button handler does
            // neither.
            if (e.Handled == true)
            {
                return;
            }

            if (MouseButtonHelper.IsDoubleClick(sender, e))
            {
                this.PushMouseMessage(OperMouseMsgType.RButtonDblClick, 0, e);
            }
            else
            {
                this.PushMouseMessage(OperMouseMsgType.RButtonDown, 0, e);
            }
            e.Handled = true;
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.PushMouseMessage(OperMouseMsgType.RButtonUp, 0, e);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel delta travels in nFlags: positive when scrolled away from the user,
            // negative toward.
            this.PushMouseMessage(OperMouseMsgType.MouseWheel, e.Delta, e);
        }
    }
}
