/*
 * Rate-limits work to one go per cycle. IsWorkTime compares the current time with the last time it
 * returned true.
 */
using System;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 周期计时器
    /// <remarks>每个周期内IsWorkTime最多返回一次true,第一次调用返回true</remarks>
    /// </summary>
    public class CycleTimer
    {
        private double _cycleMs;
        /// <summary>
        /// MinValue makes the first call's elapsed time huge, so the first call always returns
        /// true.
        /// </summary>
        private DateTime _lastWorkTime = DateTime.MinValue;
        private object _lockObject = new object();

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="cycleMs">周期(毫秒)</param>
        public CycleTimer(double cycleMs)
        {
            _cycleMs = cycleMs;
        }

        /// <summary>
        /// 是否到了工作时间,返回true时开始新的周期
        /// </summary>
        public bool IsWorkTime()
        {
            // The check and the update happen together under the lock, so of several threads
            // calling at once, only one gets true per cycle.
            lock (_lockObject)
            {
                DateTime now = DateTime.Now;
                if ((now - _lastWorkTime).TotalMilliseconds >= _cycleMs)
                {
                    _lastWorkTime = now;
                    return true;
                }
                return false;
            }
        }
    }
}
