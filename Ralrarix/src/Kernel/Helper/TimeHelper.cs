/*
 * Measures time elapsed since a static start tick, either read fresh from the clock or taken from
 * a millisecond value cached by UpdateCurrentMilliSecond. GetRelativeMilliSecond returns 0 until
 * the first update call, and after that changes only when the update is called again.
 */
using System;

namespace Ralrarix.Kernel.Helper
{
    public class TimeHelper
    {
        #region 静态变量

        /// <summary>
        /// Set once when the type is initialized; every relative value counts from it.
        /// </summary>
        private static readonly long _startTick = DateTime.Now.Ticks;

        private static int _currentMs = 0;
        #endregion

        #region 方法

        public static void UpdateCurrentMilliSecond()
        {
            // The cast to int wraps after about 24.8 days of elapsed time.
            _currentMs = (int)TickToMs(DateTime.Now.Ticks - _startTick);
        }

        public static int GetRelativeMilliSecond()
        {
            return _currentMs;
        }

        /// <summary>
        /// 获取程序启动后得毫秒数
        /// </summary>
        /// <returns></returns>
        public static int GetPreciseMilliSecond()
        {
            return (int)TickToMs(DateTime.Now.Ticks - _startTick);
        }

        /// <summary>
        /// 获取程序启动后得Ticks
        /// </summary>
        /// <returns></returns>
        public static Int64 GetRelativeTicks()
        {
            return DateTime.Now.Ticks - _startTick;
        }

        public static float GetRelativeSecond()
        {
            return 0.001f*(TickToMs(DateTime.Now.Ticks - _startTick));
        }

        /// <summary>
        /// 毫秒转换为Ticks
        /// </summary>
        /// <param name="ms">毫秒</param>
        /// <returns>Ticks</returns>
        public static Int64 MsToTick(float ms)
        {
            return (Int64)(ms * TimeSpan.TicksPerMillisecond);
        }
        
        /// <summary>
        /// Ticks转换为毫秒
        /// </summary>
        /// <param name="tick">Ticks</param>
        /// <returns>毫秒</returns>
        public static Int64 TickToMs(Int64 tick)
        {
            // Integer division by 10000 ticks per millisecond truncates, so 19999 ticks give 1 ms.
            // MsToTick goes the other way: 1.5 ms gives 15000 ticks.
            return tick/10000L;
        }
        #endregion
    }
}
