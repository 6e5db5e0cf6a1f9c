/*
 * Queues URL download requests, runs at most TaskMax of them at once through WebClient, and hands
 * the bytes back through each task's callback. AddTaskBatch puts tasks in a waiting list under
 * _lockObject. It skips URLs already loading or waiting, task ids loaded recently, and URLs whose
 * null results passed the retry limit. A background manager thread, started by the static
 * _startObject initializer, polls every couple of milliseconds: it picks the highest-priority
 * waiting tasks up to the free slots, marks their URLs as loading and starts the requests. Each
 * completion goes through OnDataReadComplete, which frees the URL, counts null results per URL and
 * records the task id so the same task is not queued again for at least _clearRecentMs. ReadDirect
 * bypasses the queue, the limit and all of this bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Collections;
using System.Threading;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// All members are static, so the queue, the limits and the manager thread are shared by the
    /// whole process.
    /// </summary>
    public static class AsyncWebStream
    {
        /// <summary>
        /// 同时进行的Web请求的最大数量(64位操作系统好象是32)
        /// </summary>
        private static int _taskMax = 32;
        /// <summary>
        /// 同时进行的Web请求的最大数量(64位操作系统好象是32)
        /// </summary>
        public static int TaskMax
        {
            get { return AsyncWebStream._taskMax; }
            // Read on every manager step, so a new value applies on the next step; lowering it
            // below the number of URLs in flight only stops new requests until enough of them
            // complete.
            set { AsyncWebStream._taskMax = value; }
        }

        /// <summary>
        /// 是否允许使用本地缓存
        /// </summary>
        public static bool IsAllowUseCache = true;

        /// <summary>
        /// 初始化本地系统
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// 线程锁
        /// </summary>
        static Object _lockObject = new Object();
        /// <summary>
        /// 启动对象，构造时启动管理线程
        /// </summary>
        static StartObject _startObject = new StartObject();
        /// <summary>
        /// 最近加载好的任务
        /// 防止完成后又加入
        /// </summary>
        private static Hashtable<string, int> _hashRecentLoadedTaskId = new Hashtable<string, int>();
        /// <summary>
        /// 清除最近加载好的任务时间器
        /// </summary>
        private static CycleTimer _clearRecentLoadedTimer = new CycleTimer(5000);
        /// <summary>
        /// 收到加载数据的总数量
        /// </summary>
        private static int _loadCount = 0;

        /// <summary>
        /// 启动对象
        /// </summary>
        private class StartObject
        {
            /// <summary>
            /// Runs once, as part of AsyncWebStream's static field initialization, because
            /// _startObject is a static field initializer; this is what starts the manager thread,
            /// and StartManagerTimer's null check keeps it to one thread.
            /// </summary>
            public StartObject()
            {
                StartManagerTimer();
            }
        }

        /// <summary>
        /// 内部的单个任务结构
        /// </summary>
        private class InnerTaskUnit
        {
            public string TaskName;
            public string Url;
            public string TaskId;
            /// <summary>
            /// The caller's callback; for queued tasks it is only invoked by OnDataReadComplete,
            /// and only when the data is non-empty.
            /// </summary>
            public AsyncWebStreamCallback CallBack;
            /// <summary>
            /// OnDataReadComplete for queued tasks and null for ReadDirect; it decides which
            /// completion path OnOpenReadCompleted takes.
            /// </summary>
            private InnerCallback _innerCallback;
            /// <summary>
            /// 优先度，数字越大优先度越高
            /// </summary>
            public int Priority;
            public InnerTaskUnit(InnerCallback innerCallback, string taskName, string url, AsyncWebStreamCallback callBack, string taskId, int priority)
            {
                _innerCallback = innerCallback;
                TaskName = taskName;
                Url = url;
                CallBack = callBack;
                TaskId = taskId;
                Priority = priority;
            }
            /// <summary>
            /// 异步数据读取完毕事件
            /// </summary>
            /// <param name="sender">事件发送者</param>
            /// <param name="evt">参数</param>
            public void OnOpenReadCompleted(Object sender, OpenReadCompletedEventArgs evt)
            {
                // Reading evt.Result rethrows the request's error when the download failed or was
                // cancelled, so such failures reach the catch branch.
                try
                {
                    byte[] buffer = null;
                    if (evt.Result != null)
                    {
                        buffer = StorageHelper.StreamToBytes(evt.Result);
                    }
                    // Queued tasks report through the inner callback so the loading set and retry
                    // counts are updated; ReadDirect tasks have none and call the user callback
                    // directly, even with a null buffer.
                    if (_innerCallback != null)
                    {
                        _innerCallback.Invoke(this, buffer);
                    }
                    else if (CallBack != null)
                    {
                        CallBack.Invoke(TaskName, Url, buffer);
                    }
                }
                catch (System.Exception)
                {
                    // Only queued tasks get a failure report here, as a null buffer; for
                    // ReadDirect the exception ends here and its callback is not called.
                    if (_innerCallback != null)
                    {
                        _innerCallback.Invoke(this, null);
                    }
                }
            }
        }
        /// <summary>
        /// 内部的单个任务CALLBACK线程参数
        /// </summary>
        private class InnerTaskCallbackParam
        {
            public InnerTaskCallbackParam(string taskName, string url, AsyncWebStreamCallback callBack, byte[] data)
            {
                this.TaskName = taskName;
                this.Url = url;
                this.CallBack = callBack;
                this.Data = data;
            }
            public readonly string TaskName;
            public readonly string Url;
            public readonly byte[] Data;
            public readonly AsyncWebStreamCallback CallBack;
        }
        /// <summary>
        /// 结束Callback线程
        /// </summary>
        private static void StartOneInnerCallback(Object state)
        {
            // Runs on a thread-pool thread queued by StartCallbackThreads, so the callback runs
            // off the manager thread and outside _lockObject.
            InnerTaskCallbackParam p = (InnerTaskCallbackParam)state;
            if (p.CallBack != null && p.Data != null)
            {
                p.CallBack.Invoke(p.TaskName, p.Url, p.Data);
            }
        }
        /// <summary>
        /// 开始Callback线程
        /// </summary>
        private static void StartCallbackThreads()
        {
            // Count is read without the lock as a cheap early exit; the list is only drained under
            // the lock below.
            if (_callbackTasks.Count <= 0)
            {
                return;
            }

            List<InnerTaskCallbackParam> arr = new List<InnerTaskCallbackParam>();
            // The entries are moved out under the lock and queued after it, so _lockObject is held
            // only for the copy.
            lock (_lockObject)
            {
                arr.AddRange(_callbackTasks);
                _callbackTasks.Clear();
            }
            foreach (InnerTaskCallbackParam p in arr)
            {
                // Entries with no callback or no data are dropped without being queued.
                if (p.CallBack != null && p.Data != null)
                {
                    ThreadPool.QueueUserWorkItem(StartOneInnerCallback, p);
                }
            }
        }

        /// <summary>
        /// 清除最近加载过的任务
        /// 防止本url结束后又被重复调用
        /// </summary>
        private static void ClearRecentLoaded()
        {
            // Called on every manager step, but only does work when _clearRecentLoadedTimer
            // reports it is time.
            if (!_clearRecentLoadedTimer.IsWorkTime())
            {
                return;
            }
            // Locks the table itself, the same lock OnDataReadComplete takes when it records a
            // task id.
            lock (_hashRecentLoadedTaskId)
            {
                int curMs = TimeHelper.GetRelativeMilliSecond();
                // Expired keys are collected first and removed afterwards, so the table is not
                // modified while EnumKeys is still being walked.
                List<string> arr = new List<string>();
                foreach (string key in _hashRecentLoadedTaskId.EnumKeys())
                {
                    // Example: an id recorded at 10000 ms is removed by a pass at 15200 ms, since
                    // 15200 - 10000 = 5200 > 5000.
                    if (curMs - _hashRecentLoadedTaskId[key] > _clearRecentMs)
                    {
                        arr.Add(key);
                    }
                }
                foreach (string key in arr)
                {
                    _hashRecentLoadedTaskId.Remove(key);
                }
            }
        }
        /// <summary>
        /// 清除最近加载过的任务保存时间为5秒
        /// </summary>
        private static int _clearRecentMs = 5000;
        /// <summary>
        ///  启动一个加载器
        /// </summary>
        private static void StartOneLoader(InnerTaskUnit taskUnit)
        {
            string url = taskUnit.Url;
            if (!IsAllowUseCache)
            {
                if (url.IndexOf("?") < 0)
                {
                    Random randObj = new Random();
                    url = url + "?random=" + randObj.Next();
                }
            }
            //URL格式为:
            //HTTP://host[:port][/path]/[?query-table]
            //格式中,[]都是可选项(表示允许取中括号里的值或忽略它)
            //HOST部分的参考见附表,在使用IP地址时可按如下格式给出:
            //http://[ip-address]:[port]/[path]/ [?query-table]
            //一般HTTP协议的端口为80,所以通常情况下端口部分可以忽略了，但除了上述格式,本语句的URL参数还可用以下格式给出:
            //HTTP://host[:port]/path1/path2/.../[;parameters][?query] [#fragment]
            //[#fragment]表示可省略的文件片段名,可不写
            Uri uri = new Uri(url);

            // A new WebClient is made per request, and its completion handler is bound to this
            // task unit so the result finds its task.
            WebClient webClient = new WebClient();
            // Every request sends the same fixed user-agent header.
            webClient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(taskUnit.OnOpenReadCompleted);
            // OpenReadAsync returns at once; the result arrives later through OnOpenReadCompleted.
            webClient.OpenReadAsync(uri);

            // Counts every request started here, whether it came from the queue or from
            // ReadDirect.
            _loadCount++;
        }
        /// <summary>
        /// Signature of OnDataReadComplete, which InnerTaskUnit calls with the downloaded bytes or
        /// with null.
        /// </summary>
        private delegate void InnerCallback(InnerTaskUnit unit, byte[] data);
        /// <summary>
        /// 下载完毕
        /// </summary>
        private static void OnDataReadComplete(InnerTaskUnit unit, byte[] data)
        {
            if (unit == null)
            {
                return;
            }

            // A null result, from a failed request or a malformed URL, adds one to this URL's
            // failure count; SelectAnMarkTasks and AddTaskBatch compare that count with
            // _retryMaxCount.
            if (data == null)
            {
                lock (_lockObject)
                {
                    if (!_hashUrlLoadedNullRetryCount.ContainsKey(unit.Url))
                    {
                        _hashUrlLoadedNullRetryCount[unit.Url] = 1;
                    }
                    else
                    {
                        _hashUrlLoadedNullRetryCount[unit.Url] = _hashUrlLoadedNullRetryCount[unit.Url] + 1;
                    }
                }
            }

            lock (_lockObject)
            {
                // The URL is freed whatever the outcome, so a later batch can request it again.
                _hashUrlLoading.Remove(unit.Url);
                // Only non-empty data reaches the caller; an empty array frees the URL but is
                // neither counted as a failure nor reported.
                if (unit.CallBack != null && data != null && data.Length != 0)
                {
                    // The caller's callback runs on the completion thread while _lockObject is
                    // held, so AddTaskBatch and task selection wait until it returns.
                    unit.CallBack.Invoke(unit.TaskName, unit.Url, data);
                    lock (_hashRecentLoadedTaskId)
                    {
                        // Recording the task id makes AddTaskBatch ignore the same id until
                        // ClearRecentLoaded removes it.
                        _hashRecentLoadedTaskId[unit.TaskId] = TimeHelper.GetRelativeMilliSecond();
                    }
                }
            }
        }

        /// <summary>
        /// 直接读取，直接回调
        /// 不应该添加组
        /// </summary>
        public static void ReadDirect(string url, AsyncWebStreamCallback callback)
        {
            // With no inner callback the result goes straight to callback, even when it is null.
            // The URL doubles as the task name and is neither counted against TaskMax nor put in
            // the loading set. A malformed URL throws to the caller.
            StartOneLoader(new InnerTaskUnit(null, url, url, callback, "", 0));
        }



        /// <summary>
        /// 关闭
        /// </summary>
        public static void Dispose()
        {
            // Stops the manager thread; waiting tasks are no longer started after this.
            if (_managerThread != null)
            {
                _managerThread.Abort();
            }
        }

        /// <summary>
        /// 计时器，加载
        /// </summary>
        private static Thread _managerThread = null;

        /// <summary>
        /// 启动管理线程
        /// </summary>
        private static void StartManagerTimer()
        {
            // Prevents a second manager thread from being started.
            if (_managerThread != null)
            {
                return;
            }
            _managerThread = new Thread(ProcManagerThread);
            // A background thread, so it does not keep the process alive on exit.
            _managerThread.IsBackground = true;
            _managerThread.Priority = ThreadPriority.Highest;
            _managerThread.Start();
        }
        /// <summary>
        /// 管理线程
        /// </summary>
        private static void ProcManagerThread()
        {
            // Polls forever; the 2 ms sleep between steps sets how quickly new tasks and queued
            // callbacks are picked up.
            while (true)
            {
                ProcManagerThreadOneStpe();
                Thread.Sleep(2);
            }
        }
        /// <summary>
        /// 管理线程一步
        /// </summary>
        private static void ProcManagerThreadOneStpe()
        {
            // Queued callbacks and expired recent ids are handled on every step, before the
            // waiting list is checked.
            StartCallbackThreads();
            ClearRecentLoaded();
            // Count is read without the lock; a task added just after this check is picked up on a
            // later step.
            if (_waitingTasks.Count <= 0)
            {
                return;
            }
            // Free slots are TaskMax minus the URLs in flight: for example, 32 with 30 loading
            // gives 2, and 0 or less starts nothing.
            int movingTskMax = _taskMax - _hashUrlLoading.Count;
            if (movingTskMax <= 0)
            {
                return;
            }
            //通过选择控制优先度
            List<AsyncWebStreamTask> arr = SelectAnMarkTasks(movingTskMax);
            foreach (AsyncWebStreamTask t in arr)
            {
                // Each selected task gets OnDataReadComplete as its inner callback, so its
                // completion frees the URL and updates the retry count.
                InnerTaskUnit unit = new InnerTaskUnit(OnDataReadComplete, t.TaskName, t.Url, t.CallBack, t.TaskId, t.Priority);
                // A malformed URL makes the Uri constructor throw UriFormatException before any
                // request is sent. It is then reported as a null result, which frees the URL and
                // counts as a failure.
                try
                {
                    StartOneLoader(unit);
                }
                catch (UriFormatException)
                {
                    OnDataReadComplete(unit, null);
                }
            }
        }
        /// <summary>
        /// A URL keeps being requested while its null count is at most 2, so it gets three failing
        /// attempts (counts none, 1, 2); AddTaskBatch rejects it once the count reaches 3.
        /// </summary>
        private static int _retryMaxCount = 2;

        /// <summary>
        /// 选择要正式请求的任务
        /// 从没完成的队列里选，选会标记本任务为正式发送的状态
        /// 选择时也会过滤掉一些队列，没有完成的，正式发送的，被自动重试的
        /// </summary>
        private static List<AsyncWebStreamTask> SelectAnMarkTasks(int max)
        {
            List<AsyncWebStreamTask> bufferList = new List<AsyncWebStreamTask>();
            lock (_lockObject)
            {
                //通过下面这行代码，将等待数组先复制出来，
                //清零waitingTasks表示正式订阅了等待数组中的所有任务
                List<AsyncWebStreamTask> arrWaitingTask = new List<AsyncWebStreamTask>(_waitingTasks);
                // The whole waiting list is cleared, not only the chosen tasks. Tasks left out by
                // the priority pick, by the filters below or by the max cutoff are dropped, and
                // return only if AddTaskBatch is given them again.
                _waitingTasks.Clear();
                _waitingTaskUrls.Clear();
                //通过使用一个辅助的数组选择优先度大的几个
                arrWaitingTask = AsyncWebStreamTask.PickTopItemsByPriority(arrWaitingTask, max);
                //过滤不满足条件的，从复制的数组里选出几个，放到bufferList里
                int len = arrWaitingTask.Count;
                // Skips empty URLs, URLs already loading and URLs past the retry limit. A
                // duplicate URL within the same pick is skipped too, because each chosen URL joins
                // the loading set at once.
                for (int i = 0; i < len; i++)
                {
                    AsyncWebStreamTask t = arrWaitingTask[i];
                    string url = t.Url;
                    //队列里没有该URL，【并发过大时有时，重复URI会传过来，所以加这样判断】
                    if (!string.IsNullOrEmpty(url) && !_hashUrlLoading.Contains(url))
                    {
                        // 失败检查
                        if (!_hashUrlLoadedNullRetryCount.ContainsKey(url) || _hashUrlLoadedNullRetryCount[url] <= _retryMaxCount)
                        {
                            bufferList.Add(t);
                            // Marked as loading while still under the lock, so the next manager
                            // step counts it against TaskMax.
                            _hashUrlLoading.Add(t.Url);
                            //够了，最大数了
                            if (bufferList.Count >= max)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // The caller starts the requests after the lock is released.
            return bufferList;
        }
        /// <summary>
        /// 等待组的URL，控制并发重复URL问题
        /// </summary>
        private static StringHashSet _waitingTaskUrls = new StringHashSet();
        /// <summary>
        /// 等待组
        /// </summary>
        private static List<AsyncWebStreamTask> _waitingTasks = new List<AsyncWebStreamTask>();
        /// <summary>
        /// CALLBACK组
        /// </summary>
        private static List<InnerTaskCallbackParam> _callbackTasks = new List<InnerTaskCallbackParam>();
        /// <summary>
        /// 正在加载的URL表
        /// 保证同样URL不被同时加载
        /// </summary>
        private static StringHashSet _hashUrlLoading = new StringHashSet();
        /// <summary>
        /// 检测已经结束的请求返回结果是否为null的数量
        /// ***************并发造成了某些任务无响应***************
        /// </summary>
        private static Hashtable<string, int> _hashUrlLoadedNullRetryCount = new Hashtable<string, int>();

        /// <summary>
        /// 添加正式发送请求的任务
        /// </summary>
        public static void AddTaskBatch(List<AsyncWebStreamTask> taskUnits, string sender)
        {
            // An empty batch does nothing.
            if (taskUnits.Count <= 0)
            {
                return;
            }
            // Rejected tasks are gathered and reported after the lock is released, so
            // BadTaskCallback runs without _lockObject held.
            List<AsyncWebStreamTask> arrBadTasks = new List<AsyncWebStreamTask>();
            lock (_lockObject)
            {
                foreach (AsyncWebStreamTask t in taskUnits)
                {
                    string url = t.Url;
                    // 失败检查
                    if (_hashUrlLoadedNullRetryCount.ContainsKey(url))
                    {
                        // A URL with recorded failures is taken out of the loading set, so the
                        // duplicate check below does not block its retry.
                        _hashUrlLoading.Remove(url);
                        // Past the limit, for example a count of 3 with _retryMaxCount 2, the task
                        // is rejected instead of queued.
                        if (_hashUrlLoadedNullRetryCount[url] > _retryMaxCount)
                        {
                            arrBadTasks.Add(t);
                            continue;
                        }
                    }
                    t.CallBack.GetHashCode();
                    //不在URL数组里,
                    //没放过加载请求默认为正式
                    //防止不结束，然后又发送请求
                    if (!_hashUrlLoading.Contains(url)
                        && !_waitingTaskUrls.Contains(url)
                        && !_hashRecentLoadedTaskId.ContainsKey(t.TaskId))
                    {
                        // Adding the URL to _waitingTaskUrls keeps further tasks for the same URL
                        // out until SelectAnMarkTasks clears the set.
                        _waitingTasks.Add(t);
                        _waitingTaskUrls.Add(url);
                    }
                }
            }
            // 回调
            foreach (AsyncWebStreamTask t in arrBadTasks)
            {
                // Invoked on the thread that called AddTaskBatch.
                if (t.BadTaskCallback != null)
                {
                    t.BadTaskCallback.Invoke(t);
                }
            }
        }
    }
}
