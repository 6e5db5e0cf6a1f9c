/*
 * Converts every non-empty osgb tile subdirectory under a source directory by spreading the work
 * over a pool of BackgroundWorkers that pull from one shared queue. StartWorkers fills the queue,
 * sizes the pool and starts the workers. Each worker keeps taking a directory until the queue is
 * empty, converting it into a folder named after the directory's last part under the result
 * directory. Counters shared by all workers drive the progress reports. When the last worker
 * completes, the shared error log is flushed into the result directory and the form is told once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Ralrarix.ExtData.Osg;
using Ralrarix.ToolLib;

namespace IxneVex
{
    /// <summary>
    /// 多线程转换osgb瓦片目录：若干 BackgroundWorker 共享一个目录队列，
    /// 每个目录调用 OsgConvert.ConvertOneDir；全部结束后在界面线程回调窗口一次
    /// </summary>
    class OsgbProcessWorkerManager
    {
        private const string TaskName = "数据转换";

        OsgbProcessForm _form;
        /// <summary>
        /// Normalised result directory; tile folder names and the log file name are appended to it
        /// directly, with no separator added.
        /// </summary>
        string _destDir;
        //待处理的瓦片目录，各线程共享
        Queue<string> _srcDirs = new Queue<string>();
        int _totalCount;
        /// <summary>
        /// _finishCount is incremented from worker threads with Interlocked; _runningCount is only
        /// changed in the completion handler.
        /// </summary>
        int _finishCount;
        int _runningCount;

        public OsgbProcessWorkerManager(OsgbProcessForm form)
        {
            _form = form;
        }

        /// <summary>
        /// 在界面线程调用；进度与结束回调经 BackgroundWorker 回到界面线程
        /// </summary>
        public void StartWorkers(string srcDataDir, string destDir, int threadNum)
        {
            _destDir = StorageHelper.ToValidDir(destDir);
            string[] srcDirs = DirectoryHelper.GetNonEmptyOsgbSubDirs(srcDataDir, null);
            foreach (string dir in srcDirs)
            {
                _srcDirs.Enqueue(dir);
            }
            _totalCount = srcDirs.Length;
            _finishCount = 0;

            // 没有目录时不启动线程，直接结束
            int workerCount = Math.Min(threadNum, _totalCount);
            // The pool never has more workers than directories: 8 threads and 3 directories start
            // 3 workers. When there are no directories, or threadNum is 0 or less, no worker
            // starts and the finish step runs at once.
            if (workerCount <= 0)
            {
                OnAllWorkersFinish();
                return;
            }
            // Set to the full pool size before any worker is started, so completions count down
            // from that number.
            _runningCount = workerCount;
            for (int i = 0; i < workerCount; i++)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += Worker_DoWork;
                worker.ProgressChanged += Worker_ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        private bool TakeNextDir(out string srcDir)
        {
            // Workers dequeue concurrently, so the emptiness check and Dequeue happen under one
            // lock; returning false ends the calling worker's loop.
            lock (_srcDirs)
            {
                if (_srcDirs.Count <= 0)
                {
                    srcDir = null;
                    return false;
                }
                srcDir = _srcDirs.Dequeue();
                return true;
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            string srcDir;
            while (TakeNextDir(out srcDir))
            {
                string tileName = StringHelper.ExtractFinalDirectoryNamePart(srcDir);
                try
                {
                    OsgConvert.ConvertOneDir(srcDir, _destDir + tileName, worker);
                }
                catch (Exception ex)
                {
                    // 一个目录出错不影响其它目录
                    lock (OsgTopBuilder._LogHelper)
                    {
                        OsgTopBuilder._LogHelper.AppendLine("OsgConvert.ConvertOneDir: " + srcDir + " " + ex.Message);
                    }
                }
                // A directory is counted whether or not its conversion succeeded, so progress
                // still reaches the total when directories fail. The percentage passed to
                // ReportProgress is unused, because the handler reads the counters instead.
                Interlocked.Increment(ref _finishCount);
                worker.ReportProgress(0);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _form.OnProgress(this, new LongTaskEventArgs(TaskName, _totalCount, _finishCount, "目录"));
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorker)sender).Dispose();
            // Completion events come back on the UI thread one at a time, so only the worker that
            // brings the count to zero triggers the finish step, and it does so once.
            _runningCount--;
            if (_runningCount == 0)
            {
                OnAllWorkersFinish();
            }
        }

        private void OnAllWorkersFinish()
        {
            // 转换过程中的错误也写入本次结果目录的日志，写后清空，不带入下一个目录对
            OsgTopBuilder._LogHelper.DestFile = _destDir + "errorLog.txt";
            OsgTopBuilder._LogHelper.FlushToFile();
            OsgTopBuilder._LogHelper.Clear();
            // The form is told only after the log has been written and cleared.
            _form.OnWorkerProcessFinish();
        }
    }
}
