using System;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 操作结果事件参数
    /// </summary>
    public class OperationEventArgs : EventArgs
    {
        private bool _success;
        private string _message;

        public OperationEventArgs(bool success, string message)
        {
            _success = success;
            _message = message;
        }

        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool Success
        {
            get { return _success; }
        }

        /// <summary>
        /// 附加信息
        /// </summary>
        public string Message
        {
            get { return _message; }
        }
    }
}
