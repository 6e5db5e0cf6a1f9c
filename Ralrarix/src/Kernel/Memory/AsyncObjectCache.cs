using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace Ralrarix.Kernel.Memory
{
    /// <summary>
    /// Object Caching object supporting Async loading. It will create worker threads to load needed objects	
    /// </summary>
    public class AsyncObjectCache<TKey, TObject> : ObjectCache<TKey, TObject>, IDisposable, IThreadLoaderListener<TKey, TObject> 
        where TObject : class
    {
        #region Properties
        public int ThreadMax = 1; // Max loading threads
        public bool IsUsePriority = true;
        public IThreadLoaderListener<TKey, TObject> Listener;
        public int WaitingMax;
        #endregion

        protected int threadCount;
        private Thread managerThread;
        private bool isStopping;
        protected List<CacheTask<TKey>> tasks = new List<CacheTask<TKey>>();
        private HashSet<TKey> hashQueued = new HashSet<TKey>();
        private HashSet<TKey> hashLoading = new HashSet<TKey>();
        private CycleTimer addTaskBatchTimer = new CycleTimer(100f);

        public AsyncObjectCache(IObjectLoader<TKey, TObject> loader) : base(loader)
        {
            objectLoader = loader;
            Listener = null;
            threadCount = 0;
            IsUsePriority = true;
            WaitingMax = 64;
            managerThread = new Thread(new ThreadStart(ProcManagerThread));
            managerThread.IsBackground = true;
            managerThread.Start();
        }

        public void Dispose()
        {
            managerThread.Abort();
            KillThreads();
            Clear();
        }

        #region tasks operation

        // clear all the tasks and hash structures, and return tasks left uncompleted

        public List<CacheTask<TKey>> ClearWaitingTasks()
        {
            List<CacheTask<TKey>> taskList = new List<CacheTask<TKey>>();

            if (Monitor.TryEnter(this))
            {
                try
                {
                    taskList.AddRange(tasks);
                    tasks.Clear();
                    hashLoading.Clear();
                    CollectGabage();
                    hashQueued.Clear();
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            return taskList;
        }

        public bool IsLoading(TKey key)
        {
            return hashLoading.Contains(key);
        }

        protected CacheTask<TKey> PickNextTask()
        {
            if (Monitor.TryEnter(this))
            {
                try
                {
                    int taskCount = tasks.Count;
                    if (threadCount < ThreadMax && taskCount > 0)
                    {
                        int findPos = 0;
                        if (IsUsePriority)
                        {
                            // find the best indx in the tasks
                            int priority = tasks[0].Priority;
                            for (int i = 1; i < taskCount; i++)
                            {
                                if (tasks[i].Priority > priority)
                                {
                                    priority = tasks[i].Priority;
                                    findPos = i;
                                }
                            }
                        }
                        CacheTask<TKey> task = tasks[findPos];
                        tasks.RemoveAt(findPos);
                        // mark the task as loading
                        if (task != null)
                        {
                            hashLoading.Add(task.Key);
                        }
                        return task;
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            return null;
        }

        private bool AddOneTaskInner(TKey key, int priority)
        {
            if (hashQueued.Count > WaitingMax)
            {
                return false;
            }

            if (Contains(key))
            {
                return false;
            }

            if (hashQueued.Contains(key))
            {
                return false;
            }

            if (hashLoading.Contains(key))
            {
                return false;
            }

            hashQueued.Add(key);

            tasks.Add(new CacheTask<TKey>(key, priority));
            return true;
        }

        // Add One Task Unit to the Queued Task List
        public bool AddTask(TKey key, int priority)
        {
            if (Monitor.TryEnter(this))
            {
                try
                {
                    return AddOneTaskInner(key, priority);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            else
            {
                return false;
            }
        }

        // Add a Task Unit list to the Queued Task List
        public void AddTask(List<CacheTask<TKey>> units)
        {
            if (addTaskBatchTimer.IsWorkTime() == false)
            {
                return;
            }

            if (hashQueued.Count > WaitingMax)
            {
                return;
            }
            if (units.Count <= 0)
            {
                return;
            }
            if (Monitor.TryEnter(this))
            {
                try
                {
                    int addNum = Math.Min(WaitingMax - hashQueued.Count, units.Count);
                    for (int i = 0; i < addNum; i++)
                    {
                        AddOneTaskInner(units[i].Key, units[i].Priority);
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        #endregion
        #region loader thread operation
        // Listener to Loader Thread event
        public bool OnLoaderThreadStart(TKey key) { return true; }
        public bool OnLoaderThreadEnd(TKey key, TObject obj) // only be called from thread loader
        {
            this.AddObject(key, obj);

            lock (this)
            {
                threadCount--;
                hashLoading.Remove(key);
                hashQueued.Remove(key);
            }

            if (this.Listener != null)
            {
                Listener.OnLoaderThreadEnd(key, obj);
            }

            return true;
        }

        // Procedure for Manager Thread
        void ProcManagerThread()
        {
            while (!isStopping)
            {
                StartLoaderThread();
#if SILVERLIGHT
				Thread.SpinWait(20);
#else
                Thread.Sleep(20);
#endif
            }
        }

        // If resource is OK, create needed Loader Threads
        void StartLoaderThread()
        {
            lock (this)
            {
                CacheTask<TKey> task = PickNextTask();
                if (task != null)
                {
                    LoaderThreadInfo info = new LoaderThreadInfo() 
                    {
                        Key = task.Key,
                        Listener = this,
                        Loader = this.objectLoader
                    };
                    Thread thread = new Thread(new ThreadStart(info.ProcLoaderThread));
                    thread.IsBackground = true;
                    threadCount++;
                    thread.Start();
                }
            }
        }

        // Stop All Threads
        bool KillThreads()
        {
            lock (this)
            {
                isStopping = true;
                return true;
            }
        }
        #endregion

        #region helper
        internal class LoaderThreadInfo
        {
            public IObjectLoader<TKey, TObject> Loader;
            public TKey Key;
            public IThreadLoaderListener<TKey, TObject> Listener;
            public int LoadPriority;

            public void ProcLoaderThread ()
	        {
                bool loaded = false;
                try 
	            {
                    if (Loader == null)
                    {
                        return;
                    }
                    if (Listener != null)
                    {
                        Listener.OnLoaderThreadStart(Key);
                    }

                    TObject obj = Loader.LoadObject(Key);
                    loaded = true;
                    if (Listener != null)
                    {
                        Listener.OnLoaderThreadEnd(Key, obj);
                    }
	            }
	            catch (Exception ex)
	            {
                    Debug.WriteLine(ex.Message);
                    if (!loaded && Listener != null)
                    {
                        Listener.OnLoaderThreadEnd(Key, null);
                    }
	            }
	        }
        }
        #endregion
    }
}
