/*
 * Carries the progress of a long-running task through events as read-only values. The shorter
 * constructors chain to the four-argument one. They default total and current to 0 and the
 * description to an empty string, so an instance built from a name alone reports no measurable
 * progress.
 */
using System;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 长时间任务的进度参数
    /// </summary>
    public class LongTaskEventArgs : EventArgs
    {
        private string _name;
        private int _total;
        private int _current;
        private string _description;

        public LongTaskEventArgs(string name)
            : this(name, 0, 0, "")
        {
        }

        public LongTaskEventArgs(string name, int total, int current)
            : this(name, total, current, "")
        {
        }

        /// <summary>
        /// Values are stored as given, with no range check, so current may exceed total; a reader
        /// that computes a fraction must handle total 0.
        /// </summary>
        public LongTaskEventArgs(string name, int total, int current, string description)
        {
            _name = name;
            _total = total;
            _current = current;
            _description = description;
        }

        /// <summary>
        /// 任务名称
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// 总数量,0表示没有进度
        /// </summary>
        public int Total
        {
            get { return _total; }
        }

        /// <summary>
        /// 当前完成的数量
        /// </summary>
        public int Current
        {
            get { return _current; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _description; }
        }
    }
}
