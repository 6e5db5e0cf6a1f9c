/*
 * Event arguments carrying a read-only success flag that is set once in the constructor.
 */
using System;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 操作结果事件参数
    /// </summary>
    public class OperationEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction with no setter, so handlers cannot change the reported outcome.
        /// </summary>
        private bool _success;

        public OperationEventArgs(bool success, string message)
        {
            _success = success;
        }

        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool Success
        {
            get { return _success; }
        }
    }
}
