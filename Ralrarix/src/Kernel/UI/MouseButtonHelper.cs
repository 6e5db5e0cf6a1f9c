/*
 * Detects a double click from ClickCount, or from two calls for the same sender within 300 ms.
 * That time is converted by TimeHelper.MsToTick and compared with DateTime.Now ticks, and the last
 * sender and time are shared static state.
 */
using System;
using System.Windows.Input;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.UI
{
    public static class MouseButtonHelper
    {
        private static WeakReference _lastSender = null;
        private static long _lastSenderTick = 0;
        static long _doubleClickTime = TimeHelper.MsToTick(300f);

        public static bool IsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return true;
            }

            bool isDoubleClick = false;
            if (_lastSender != null && _lastSender.Target == sender)
            {
                if(DateTime.Now.Ticks - _lastSenderTick < _doubleClickTime)
                {
                    isDoubleClick = true;
                }
            }

            // Recorded on every call, so a click on another element resets the pair; the
            // WeakReference avoids keeping the sender alive.
            _lastSender = new WeakReference(sender);
            _lastSenderTick = DateTime.Now.Ticks;
            return isDoubleClick;
        }
    }
}
