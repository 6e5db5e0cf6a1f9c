/*
 * Raises an event only when the handler is non-null, so callers can fire events without checking
 * for subscribers.
 */
using System;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 事件辅助类
    /// </summary>
    public static class EventHelper
    {
        /// <summary>
        /// 有订阅者时触发事件
        /// </summary>
        public static void FireEvent<T>(EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
