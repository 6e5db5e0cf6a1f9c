/*
 * Caches objects by key together with the time each was last touched, loading missing ones through
 * an IObjectLoader on demand. Two passes shrink it: CollectTimeoutUnits drops units idle longer
 * than ObjectTimeoutMs, and RemoveCacheTail drops the least recently accessed ones until about
 * three quarters of Capacity remain. Each removed object is handed back to the loader's
 * ReleaseObject. Both passes take the lock with Monitor.TryEnter and skip their work when another
 * thread holds it, while AddObject waits on the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;


namespace Ralrarix.Kernel.Memory
{
    public class ObjectCache<TKey, TObject> : IObjectCache<TKey, TObject> where TObject : class
    {
        #region Properties
        /// <summary>
        /// A soft limit: only CollectGabage checks it, and trimming then leaves about 75% of it.
        /// </summary>
        public int Capacity;
        public bool IsUseRelativeTimeOut = true; // if current is normal, set to false
        /// <summary>
        /// When true, the timeout pass does nothing; capacity trimming and Clear still remove
        /// units.
        /// </summary>
        public bool  IsIgnoreTimeOutCheck;
        #endregion

        protected IObjectLoader<TKey, TObject> objectLoader;
        private CycleTimer _timeoutClearTimer;
        private int _objectTimeoutMs; // expired if exceed this time. Default is 100 seconds
        /// <summary>
        /// Counts AccessObject calls so that the timeout pass is tried only once per 10000
        /// accesses.
        /// </summary>
        private int _collectTriggerCount;
        private IHashtable<TKey, CacheUnit> _hashLoaded = new Hashtable<TKey, CacheUnit>(); // loaded objects hash

        #region constructor and destructor

        public ObjectCache(IObjectLoader<TKey, TObject> loader)
        {
            objectLoader = loader;
            Capacity = 32;
            ObjectTimeoutMs = 100000;

            _hashLoaded = new Hashtable<TKey, CacheUnit>();
        }
        #endregion

        public int ObjectTimeoutMs
        {
            get
            {
                return _objectTimeoutMs;
            }
            set
            {
                _objectTimeoutMs = value;
                // The timeout scan period is half the timeout but at least 5 seconds: 100000 gives
                // 50000 ms, and 6000 gives 5000 ms.
                int clearTimeMs = Math.Max(5000, _objectTimeoutMs / 2);
                _timeoutClearTimer = new CycleTimer(clearTimeMs);
            }
        }

        #region Member functions

        public int Count { get { return this._hashLoaded.Count; } }

        // if exists in the cache
        public bool Contains(TKey key)
        {
            return _hashLoaded.ContainsKey(key);
        }

        // access the object to be used. if autoLoad, load an object that does not exist
        public TObject AccessObject(TKey key, bool autoLoad = false)
        {
            // The counter starts at 0, so the first access and then every 10000th one try a
            // timeout pass; that pass may still skip on its own timer.
            if (_collectTriggerCount % 10000 == 0)
            {
                CollectTimeoutUnits();
                _collectTriggerCount = 0;
            }
            _collectTriggerCount++;


            CacheUnit unit = _hashLoaded[key];
            TObject obj = default(TObject);
            // only access not null element
            if (unit != null && unit.Object != null)
            {
                // A hit refreshes the access time, which both eviction passes rank units by.
                unit.AccessMs = Helper.TimeHelper.GetRelativeMilliSecond();
                return unit.Object;
            }
            else if (autoLoad)
            {
        
                if (_hashLoaded.ContainsKey(key))// prevent null object loop - dirty key
                {
                    return obj; // the object loaded failed - to prevent a second time loading, null object is loaded-success
                }
                if (objectLoader != null)
                {
                    // Loading runs on the calling thread outside the lock; if another caller adds
                    // the same key first, AddObject keeps the existing object and this call still
                    // returns its own newObj.
                    TObject newObj = objectLoader.LoadObject(key);
                    AddObject(key, newObj);
                    return newObj;
                }
            }
            return obj;
        }


        // return true if the object is added to the cache
        public bool AddObject(TKey key, TObject obj)
        {
            // Null objects are refused with false and leave the key absent.
            if (obj == null)
            {
                return false;
            }

            lock (this)
            {
                // An existing key is kept as is; the new object is not stored and false is
                // returned.
                if (this.Contains(key))
                {
                    return false;
                }
                else
                {
                    CacheUnit unit = new CacheUnit();
                    this._hashLoaded[key] = unit;
                    unit.Key = key;
                    unit.Object = obj;
                    unit.AccessMs = Helper.TimeHelper.GetRelativeMilliSecond();
                    return true;
                }
            }
        }

        // destroy all the unused objects in the system
        public void CollectGabage()
        {
            CollectTimeoutUnits();
            // Example: Capacity 32 with 40 units trims to about 24, removing the 16 least recently
            // accessed.
            if (_hashLoaded.Count > Capacity)
            {
                RemoveCacheTail();
            }
        }

        public bool RemoveObject(TKey key)
        {
            // Unlike the eviction passes, this does not call ReleaseObject.
            return _hashLoaded.Remove(key);
        }

        public void Clear()
        {
            // Passing the full count removes every unit without sorting, and each removed object
            // is released to the loader; if the lock is busy, nothing is removed.
            RemoveCacheTail(_hashLoaded.Count);
        }
        #endregion

        #region cache items operations

        private void CollectTimeoutUnits()
        {
            // if is ignored to collect timeout object, return - for example, when index is building.
            // should not remove object that in use
            if (IsIgnoreTimeOutCheck)
            {
                return;
            }
            // if no timeout for currect setting, return
            if(_objectTimeoutMs <= 0)
            {
                return;
            }

            // if not work time, return
            if(_timeoutClearTimer.IsWorkTime() == false)
            {
                return;
            }

            if (Monitor.TryEnter(this))
            {
                try
                {
                    if (_hashLoaded.Count <= 0)
                    {
                        return;
                    }

                    List<CacheUnit> allUnits = GetAllUnits();
                    // calculate now time
                    int now;
                    // Relative mode measures age against the newest access in the cache rather
                    // than the clock: with newest 200000 and timeout 100000, a unit touched at
                    // 90000 (age 110000) is removed and one touched at 150000 stays.
                    if (IsUseRelativeTimeOut)
                    {
                        now = 0;
                        for (int i = 0; i < allUnits.Count ; i++)
                        {
                            CacheUnit unit = allUnits[i];
                            if (unit != null && unit.AccessMs > now)
                            {
                                now = unit.AccessMs;
                            }
                        }
                    }
                    else
                    {
                        now = Helper.TimeHelper.GetRelativeMilliSecond();
                    }

                    // select the timeout units
                    List<CacheUnit> unitsToRemove = new List<CacheUnit>();
                    for (int i = 0; i < allUnits.Count; i++)
                    {
                        CacheUnit unit = allUnits[i];
                        // see whether it's timeout
                        if (unit != null && (now - unit.AccessMs > _objectTimeoutMs))
                        {
                            unitsToRemove.Add(unit);
                        }
                    }

                    // destroy units
                    RemoveUnits(unitsToRemove);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        // remove cache till count left
        void RemoveCacheTail(int toRemove = 0)
        {
            if (Monitor.TryEnter(this))
            {
                try
                {
                    if (_hashLoaded.Count <= 0)
                    {
                        return;
                    }

                    List<CacheUnit> allUnits = GetAllUnits();
                    // Zero means trim down to capacity; a count larger than the number of units is
                    // capped below.
                    if (toRemove == 0)  // exceed the capatity
                    {
                        int capacityTarget = SystemHelper.ToInt(this.Capacity * 0.75);
                        toRemove = allUnits.Count - capacityTarget;
                    }
                    toRemove = Math.Min(toRemove, allUnits.Count);
                    // Sorting by access time puts the oldest units first; when every unit goes the
                    // order does not matter, so the sort is skipped.
                    if (toRemove > 0 && toRemove != allUnits.Count)
                    {
                        allUnits.Sort(new CacheUnitTimeComparer()); // sort ascending 
                    }
                    List<CacheUnit> unitsToRemove = new List<CacheUnit>();
                    for (int i = 0; i < toRemove; i++)
                    {
                        // choose the front ones
                        CacheUnit unit = allUnits[i];
                        // destroy it
                        if (unit != null)
                        {
                            unitsToRemove.Add(unit);
                        }
                    }
                    RemoveUnits(unitsToRemove);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        void RemoveUnits(List<CacheUnit> unitsToRemove)
        {
            foreach (CacheUnit unit in unitsToRemove)
            {
                if (unit != null)
                {
                    // The unit leaves the table before the loader gets its object back.
                    this._hashLoaded.Remove(unit.Key);
                    if (this.objectLoader != null)
                    {
                        this.objectLoader.ReleaseObject(unit.Key, unit.Object);
                    }
                }
            }
        }

        List<CacheUnit> GetAllUnits()
        {
            List<CacheUnit> units = new List<CacheUnit>();
            // Units whose Object is null are left out, so the result can be shorter than Count.
            foreach (TKey key in _hashLoaded.EnumKeys())
            {
                CacheUnit unit = _hashLoaded[key];
                if (unit != null && unit.Object != null)
                {
                    units.Add(unit);
                }
            }
            return units;
        }

        public List<TObject> EnumValues()
        {
            // Returns a new list holding the object of every non-empty unit.
            List<CacheUnit> units = GetAllUnits();
            List<TObject> objList = new List<TObject>();
            foreach (CacheUnit unit in units)
            {
                objList.Add(unit.Object);
            }
            return objList;
        }
        #endregion

        #region helper
        // comparer for comparing the access time of cache units
        class CacheUnitTimeComparer : IComparer<CacheUnit>
        {
            public int Compare(CacheUnit unit1, CacheUnit unit2)
            {
                // A null unit compares equal to anything.
                if (unit1 == null || unit2 == null)
                {
                    return 0;
                }

                // Sorts ascending by access time, so the least recently used unit comes first.
                if (unit1.AccessMs > unit2.AccessMs)
                {
                    return 1;
                }
                else if (unit1.AccessMs < unit2.AccessMs)
                {
                    return -1;
                }
                else return 0;

            }
        }

        class CacheUnit
        {
            public TKey Key;
            public TObject Object;

            /// <summary>
            /// This stamp comes from TimeHelper.GetRelativeMilliSecond and is set on add and on
            /// each hit.
            /// </summary>
            public int	AccessMs;
        }

        #endregion
    }
}
