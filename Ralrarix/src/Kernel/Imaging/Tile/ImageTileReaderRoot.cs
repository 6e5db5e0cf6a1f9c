/*
 * Downloads image tiles addressed by quadtree handles and keeps their bytes in a bounded cache.
 * PrepareLoadingTask turns each cache request into at most one web task per tile, skipping URLs
 * already known to return nothing. When a task completes, OnReadTextureBlockDataCompleted decodes
 * the payload, parses the level and indices back out of the task name and stores the bytes under a
 * rebuilt handle, where IsBlockLoaded and AccessBlockData find them. Subclasses supply the URL
 * through ToImageUrl and may replace the task-building and completion steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Memory;
using Ralrarix.Kernel.Mat;
using Ralrarix.Kernel.Imaging.Tile;
using Ralrarix.Kernel.Mat.Index;

namespace Ralrarix.Kernel.Imaging.Tile
{
    public class ImageTileReaderRoot : IDisposable
    {

        /// <summary>
        /// When set, AccessBlockData hides small blocks at coarse levels; the exact condition is in
        /// that method.
        /// </summary>
        internal bool IgnoreNullImageNotify = false;

        #region 常量

        /// <summary>
        /// Prefix of every task name; completion handlers only store data whose task name contains
        /// it.
        /// </summary>
        protected const string ImageDataBlock = "imageblock";
        protected const string ImageSep = ",";

        #endregion

        #region 数据成员

        /// <summary>
        /// Decoded tile bytes, keyed by handles built with a last FormHandle argument of 0; the
        /// constructor sets its capacity to 1024 entries.
        /// </summary>
        protected ObjectCache<Int64Handle, Byte[]> _textureDataCache;

        private ImageTileType _tileType;

        private string _serviceUrl;
        private string _imageName;

        /// <summary>
        /// URLs that answered with nothing or failed; nothing removes entries, so such a URL is
        /// never requested again by this reader.
        /// </summary>
        private StringHashSet _hashEmptyUrls = new StringHashSet();

        #endregion

        #region 构造函数

        public ImageTileReaderRoot(ImageTileType tileType, string serviceUrl, string imageName)
        {
            _tileType = tileType;
            _serviceUrl = serviceUrl;
            _imageName = imageName;

            _textureDataCache = new ObjectCache<Int64Handle, byte[]>(null);
            _textureDataCache.Capacity = 1024;
        }

        public void Dispose()
        {
            // Only the byte cache is cleared; the set of empty URLs is kept.
            _textureDataCache.Clear();
        }

        #endregion

        #region 对数据成员的存取

        protected string ServiceUrl
        {
            get { return _serviceUrl; }
        }

        protected string ImageName
        {
            get { return _imageName; }
        }

        public ImageTileReaderInfo Info
        {
            // A new info object is built on every read from the three constructor values.
            get { return new ImageTileReaderInfo(_tileType, _serviceUrl, _imageName); }
        }

        protected void AddEmptyUrl(string url)
        {
            _hashEmptyUrls.Add(url);
        }

        protected bool IsEmptyUrl(string url)
        {
            return _hashEmptyUrls.Contains(url);
        }

        #endregion

        /// <summary>
        /// Error callback given to each web task: the failing URL is marked empty, so later
        /// PrepareLoadingTask calls skip it.
        /// </summary>
        protected void OnBadLoadingTask(AsyncWebStreamTask badTask)
        {
            if (badTask == null) { return; }
            _hashEmptyUrls.Add(badTask.Url);
        }

        protected virtual List<AsyncWebStreamTask> FormWebStreamTaskUnits(CacheTask<Int64Handle> taskUnit)
        {
            List<AsyncWebStreamTask> tasks = new List<AsyncWebStreamTask>();

            Int64Handle handle = taskUnit.Key;

            // The quadtree Y index is used as the z index in task names and URLs.
            int level = QuadTreeHandle.GetLevel(handle);
            int xIndex = QuadTreeHandle.GetXIndex(handle);
            int zIndex = QuadTreeHandle.GetYIndex(handle);
            string taskName = ToTaskName(level, xIndex, zIndex);
            string url = ToImageUrl(level, xIndex, zIndex);

            // A known-empty URL yields an empty list, so the request produces no task at all.
            if (!IsEmptyUrl(url))
            {
                AsyncWebStreamTask task = new AsyncWebStreamTask(taskName, url, 
                    OnReadTextureBlockDataCompleted,
                    taskUnit.Priority, OnBadLoadingTask);
                tasks.Add(task);
            }

            return tasks;
        }

        protected virtual void OnReadTextureBlockDataCompleted(string taskName, string taskUrl, byte[] rawData)
        {
            // The payload is decoded before it is checked; an empty decode result for a non-null
            // response marks the URL empty, while a null response marks nothing here.
            byte[] data = StorageHelper.ExtractGb2312Base64(rawData);
            if (rawData != null)
            {
                if (data == null || data.Length == 0)
                {
                    AddEmptyUrl(taskUrl);
                }
            }

            if (data != null && data.Length != 0 && taskName.IndexOf(ImageDataBlock) >= 0)
            {
                // The name is split back into its parts, e.g. "imageblock,3,5,7" gives level 3, x
                // 5 and z 7; an unparsable part becomes 0 through TryParse.
                string[] ns = taskName.Split(ImageSep.ToCharArray());
                int level, xIndex, zIndex;
                int.TryParse(ns[1], out level);
                int.TryParse(ns[2], out xIndex);
                int.TryParse(ns[3], out zIndex);

                Int64Handle handle = QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);

                // CollectGabage runs before every insert; the key has the same form that
                // AccessBlockData rebuilds from level and indices.
                _textureDataCache.CollectGabage();
                _textureDataCache.AddObject(handle, data);
            }
        }

        public virtual string ToImageUrl(int level, int xIndex, int zIndex)
        {
            // The base reader has no URL scheme; subclasses override this.
            return "";
        }

        protected virtual string ToTaskName(int level, int xIndex, int zIndex)
        {
            // This format must stay in step with the parse in OnReadTextureBlockDataCompleted:
            // prefix, level, x and z, separated by commas.
            return ImageDataBlock + ImageSep + level.ToString() + ImageSep + xIndex.ToString() + ImageSep + zIndex.ToString();
        }

        /// <summary>
        /// Each request adds whatever tasks FormWebStreamTaskUnits returns for it, possibly none,
        /// in request order.
        /// </summary>
        public List<AsyncWebStreamTask> PrepareLoadingTask(List<CacheTask<Int64Handle>> taskUnits)
        {
            List<AsyncWebStreamTask> tasks = new List<AsyncWebStreamTask>();

            foreach (CacheTask<Int64Handle> taskUnit in taskUnits)
            {
                List<AsyncWebStreamTask> moreTasks = FormWebStreamTaskUnits(taskUnit);
                tasks.AddRange(moreTasks);
            }

            return tasks;
        }

        public virtual bool IsBlockLoaded(Int64Handle handle)
        {
            return _textureDataCache.Contains(handle);
        }

        public virtual Byte[] AccessBlockData(int level, int xIndex, int zIndex)
        {
            Int64Handle handle = QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);
            byte[] data = _textureDataCache.AccessObject(handle, false);
            // With IgnoreNullImageNotify on, a cached block under 6000 bytes at a level below 5 is
            // reported as null. For example, 4000 bytes at level 3 gives null, while the same
            // bytes at level 5 are returned.
            if (IgnoreNullImageNotify && data != null && data.Length < 6000 && level < 5)
            {
                return null;
            }
            return data;
        }

        public virtual WriteableBitmapEx AccessBlockBitmap(int level, int xIndex, int zIndex)
        {
            // The base reader only serves raw bytes; bitmap access is left to subclasses.
            return null;
        }
    }
}
