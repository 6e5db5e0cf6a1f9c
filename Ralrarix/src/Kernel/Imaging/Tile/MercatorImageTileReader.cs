/*
 * Reads tiles from a Mercator tile service by mapping each requested block onto the service's own
 * tiles. The block's row index is flipped first, then tileSource.CalcOverlayUnits lists the
 * service tiles that cover the block. FormTaskUrls builds one URL and task name per tile,
 * downloads land in tileSource under handles parsed from those names, and AccessBlockBitmap asks
 * tileSource to assemble the block bitmap. Raw bytes are never exposed through AccessBlockData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Ralrarix.Kernel.Imaging;
using Ralrarix.Kernel.Mat;
using Ralrarix.Kernel.Mat.Index;

namespace Ralrarix.Kernel.Imaging.Tile
{
    public class MercatorImageTileReader : ImageTileReaderRoot, IImageTileReader
    {
        /// <summary>
        /// Holds downloaded tile bytes and bitmaps; the download callback and bitmap access share
        /// it.
        /// </summary>
        MercatorTileSource tileSource = new MercatorTileSource();

        /// <summary>
        /// URL prefix for every request; the tile query is appended after it, starting with
        /// "&amp;".
        /// </summary>
        string layerService = "";

        internal MercatorImageTileReader(ImageTileType tileType, string serviceUrl)
            : base(tileType, serviceUrl, "")
        {
            layerService = serviceUrl;
        }

        int GetReverseZIndex(int level, int xIndex, int zIndex)
        {
            // Flips the row index within a level: at level L there are 2^(19 - L) rows, so at
            // level 17 there are 4 rows, z 0 becomes 3 and z 3 becomes 0.
            level = 18 - level + 1;
            return (1 << level) - 1 - zIndex;
        }

        /// <summary>
        /// Builds the handle of the same block with its row index flipped, keeping the level and x.
        /// </summary>
        Int64Handle GetReversedHandle(Int64Handle handle)
        {
            int level = QuadTreeHandle.GetLevel(handle);
            int xIndex = QuadTreeHandle.GetXIndex(handle);
            int zIndex = QuadTreeHandle.GetYIndex(handle);

            zIndex = GetReverseZIndex(level, xIndex, zIndex);
            handle = QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);

            return handle;
        }

        protected override void OnReadTextureBlockDataCompleted(string taskName, string taskUrl, Byte[] data)
        {
            // Unlike the base class, the payload is not decoded: a null or empty response marks
            // the URL empty, and non-empty bytes go to tileSource as they are.
            if (data == null || data.Length == 0) { AddEmptyUrl(taskUrl); }

            if (data != null && data.Length != 0 && taskName.IndexOf(ImageDataBlock) >= 0)
            {
                tileSource.AddTileData(ExtractTileHandleFromTaskName(taskName), data);
            }
        } 

        /// <summary>
        /// Parses a name built by FormTaskUrls, whose parts are zoom, tile x and tile y, so the
        /// handle is in service tile coordinates, not block coordinates.
        /// </summary>
        Int64Handle ExtractTileHandleFromTaskName(string taskName)
        {
            string[] ns = taskName.Split(ImageSep.ToCharArray());
            int level, xIndex, zIndex;
            int.TryParse(ns[1], out level);
            int.TryParse(ns[2], out xIndex);
            int.TryParse(ns[3], out zIndex);

            return QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);
        }

        protected override List<AsyncWebStreamTask> FormWebStreamTaskUnits(CacheTask<Int64Handle> taskUnit)
        {
            List<AsyncWebStreamTask> tasks = new List<AsyncWebStreamTask>();

            Int64Handle handle = taskUnit.Key;

            int level = QuadTreeHandle.GetLevel(handle);
            int xIndex = QuadTreeHandle.GetXIndex(handle);
            int zIndex = QuadTreeHandle.GetYIndex(handle);

            List<string> taskNames;
            List<string> urls;
            // One block can need several service tiles, so names and URLs come back as parallel
            // lists of equal length.
            FormTaskUrls(level, xIndex, zIndex, out taskNames, out urls);

            for (int i = 0; i < taskNames.Count; i++)
            {
                string url = urls[i];
                string taskName = taskNames[i];

                if (!IsEmptyUrl(url))
                {
                    // Each task gets a lambda that forwards to the overridden completion handler.
                    AsyncWebStreamTask task = new AsyncWebStreamTask(taskName, url, (tskName, tskUrl, rawData) =>
                    {
                        OnReadTextureBlockDataCompleted(tskName, tskUrl, rawData);
                    }, taskUnit.Priority, OnBadLoadingTask);
                    tasks.Add(task);
                }
            }

            return tasks;
        }

        List<AsyncWebStreamTask> FormWebStreamTaskUnitsMono(CacheTask<Int64Handle> taskUnit)
        {
            Int64Handle handle = taskUnit.Key;

            if (!IsBlockLoaded(handle))
            {
                int level = QuadTreeHandle.GetLevel(handle);
                int xIndex = QuadTreeHandle.GetXIndex(handle);
                int zIndex = QuadTreeHandle.GetYIndex(handle);

                List<string> taskNames;
                List<string> urls;
                FormTaskUrls(level, xIndex, zIndex, out taskNames, out urls);

                for (int i = 0; i < taskNames.Count; i++)
                {
                    string url = urls[i];
                    string taskName = taskNames[i];

                    Int64Handle tileHandle = ExtractTileHandleFromTaskName(taskName);

                    if (!tileSource.IsBitmapLoaded(tileHandle))
                    {
                        WriteableBitmapEx mapBmp = WriteableBitmapEx.CreateFromUrl(url);
                        tileSource.AddTileBitmap(tileHandle, mapBmp);

                        tileSource.AddTileData(tileHandle, new byte[1]);
                    }
                }
            }

            return new List<AsyncWebStreamTask>();
        }

        protected void FormTaskUrls(int level, int xIndex, int zIndex, out List<string> taskNames, out List<string> urls)
        {
            taskNames = new List<string>();
            urls = new List<string>();

            // Rows are flipped before the overlay calculation, so tileSource works with flipped
            // indices.
            zIndex = GetReverseZIndex(level, xIndex, zIndex);

            Debug.Assert(xIndex == 0 || ((xIndex % (1 << level) != 0) && zIndex != 0 && ((zIndex + 1) % (1 << level) != 0)));

            List<MercatorTileSource.LoadUnit> loadUnits = tileSource.CalcOverlayUnits(level, xIndex, zIndex);
            foreach (var unit in loadUnits)
            {
                // Example: a unit with Tx 10, Ty 20 and Zoom 5 gives the service string followed
                // by "&x=10&y=20&z=5" and the task name "imageblock,5,10,20".
                string url = this.layerService + string.Format("&x={0}&y={1}&z={2}", unit.Tx, unit.Ty, unit.Zoom);
                string taskName = ImageDataBlock + ImageSep + unit.Zoom.ToString() + ImageSep + unit.Tx.ToString() + ImageSep + unit.Ty.ToString();
                taskNames.Add(taskName);
                urls.Add(url);
            }
        }

        public override bool IsBlockLoaded(Int64Handle handle)
        {
            // The handle is flipped before the cache lookup, matching the flipped rows used for
            // requests.
            handle = GetReversedHandle(handle);

            return _textureDataCache.Contains(handle);
        }

        // WriteableBitmap方式下是直接取处理过的图形。因此此方法永远为null。
        public override byte[] AccessBlockData(int level, int xIndex, int zIndex)
        {
            return null;
        }

        public override WriteableBitmapEx AccessBlockBitmap(int level, int xIndex, int zIndex)
        {
            // The row index is flipped the same way as for requests before tileSource prepares the
            // bitmap.
            zIndex = GetReverseZIndex(level, xIndex, zIndex);
            Int64Handle handle = QuadTreeHandle.FormHandle(level, xIndex, zIndex, 0);

            return tileSource.PrepareBlockBitmap(level, xIndex, zIndex);
        }
    }
}
