/*
 * Describes one queued web request: its URL, the callback that receives the data, a failure
 * callback and a priority. TaskId is set from the URL, so two tasks for the same URL share one id.
 * PickTopItemsByPriority returns at most max tasks, highest priority first.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 一个Web请求任务
    /// </summary>
    public class AsyncWebStreamTask
    {
        public readonly string TaskName;
        public readonly string Url;
        /// <summary>
        /// 任务标识，用于过滤重复任务，取URL
        /// </summary>
        public readonly string TaskId;
        /// <summary>
        /// 优先度，数字越大优先度越高
        /// </summary>
        public readonly int Priority;
        public readonly AsyncWebStreamCallback CallBack;
        /// <summary>
        /// 多次重试仍失败的任务回调
        /// </summary>
        public readonly Action<AsyncWebStreamTask> BadTaskCallback;

        public AsyncWebStreamTask(string taskName, string url, AsyncWebStreamCallback callBack, int priority, Action<AsyncWebStreamTask> badTaskCallback)
        {
            TaskName = taskName;
            Url = url;
            TaskId = url;
            CallBack = callBack;
            Priority = priority;
            BadTaskCallback = badTaskCallback;
        }

        /// <summary>
        /// 按优先度从高到低选出最多max个任务
        /// </summary>
        public static List<AsyncWebStreamTask> PickTopItemsByPriority(List<AsyncWebStreamTask> tasks, int max)
        {
            return CollectionHelper.PickTopItems(tasks, new PriorityComparer(), max);
        }

        /// <summary>
        /// PickTopItems picks the smallest first, so the comparison is reversed.
        /// </summary>
        private class PriorityComparer : IComparer<AsyncWebStreamTask>
        {
            public int Compare(AsyncWebStreamTask x, AsyncWebStreamTask y)
            {
                // Arguments are swapped: for priorities 5 and 1, comparing x=5 with y=1 gives a
                // negative result, so 5 counts as smaller and is picked first.
                return y.Priority.CompareTo(x.Priority);
            }
        }
    }
}
