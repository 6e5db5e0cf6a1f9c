/*
 * Event arguments that carry one result of type T, fixed at construction and read only through
 * Result.
 */
using System;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 带结果的事件参数
    /// </summary>
    public class TypedEventArgs<T> : EventArgs
    {
        private T _result;

        public TypedEventArgs(T result)
        {
            _result = result;
        }

        public T Result
        {
            get { return _result; }
        }
    }
}
