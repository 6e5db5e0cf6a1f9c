/*
 * Builds 256x256 blocks of the program's level/x/z grid out of spherical Mercator tiles. Raw tile
 * bytes (AddTileData), decoded bitmaps (GetTileBitmap, AddTileBitmap) and the tile-row range of
 * each block row are cached in Hashtables keyed by QuadTreeHandle, and each table is cleared
 * completely once it passes its cap. CalcOverlayUnits lists the tiles still missing so the caller
 * can fetch them and add them. Once every tile is present and decodes, PrepareBlockBitmap copies
 * one source row per output row into a single shared result bitmap. Only the two Add methods take
 * a lock.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel.Mat.Index;
using Ralrarix.Kernel.Mat;
using Ralrarix.Kernel;

namespace Ralrarix.Kernel.Imaging.Tile {
    class MercatorTileSource {
        /// <summary>
        /// An inclusive range of Mercator tile rows covering one grid block row.
        /// </summary>
        internal class TileYRangeUnit {
            public int tileMinY;
            public int tileMaxY;
            public TileYRangeUnit(int min, int max) {
                tileMinY = min;
                tileMaxY = max;
            }
        }
        /// <summary>
        /// Keyed with x set to 0, since the row range depends only on level and zIndex.
        /// </summary>
        Ralrarix.Kernel.Hashtable<Int64Handle, TileYRangeUnit> _hashTileRanges = new Hashtable<Int64Handle, TileYRangeUnit>();
        //瓦片数据
        Ralrarix.Kernel.Hashtable<Int64Handle, byte[]> _hashTileData = new Ralrarix.Kernel.Hashtable<Int64Handle,byte[]>();
        Ralrarix.Kernel.Hashtable<Int64Handle, WriteableBitmapEx> _hashTileBitmap = new Ralrarix.Kernel.Hashtable<Int64Handle, WriteableBitmapEx>();
        /// <summary>
        /// When a table's count goes over its cap, it is cleared all at once, so every cached entry
        /// is lost, not just the oldest one.
        /// </summary>
        const int TileDataMax = 256;//最多保存的影像数据瓦片数量
        const int TileRangeMax = 1024;//瓦片范围最大保存数量
        const int TilePixelMax = 128;//瓦片像素最大保存数量
        const int BlockSize = 256;
        /// <summary>
        /// Every call to PrepareBlockBitmap returns this same instance, so each call overwrites the
        /// previous result.
        /// </summary>
        WriteableBitmapEx _resultBitmap = new WriteableBitmapEx(BlockSize, BlockSize);
        public MercatorTileSource() {
        }
        /// <summary>
        /// 给定瓦片索引编号，计算经纬度
        /// </summary>
        /// <param name="zoom"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        static public Point ToLngLat(int zoom, double x, double y) {
            // Inputs are tile units and may be fractional. At zoom 1 the tile point (1, 1) gives
            // longitude 0 and latitude atan(sinh(0)) = 0, and y = 0 gives a latitude of about
            // 85.05.
            double tmp = (double)(1 << zoom);
            var lon = (x / tmp) * 360.0 - 180.0;
            var lat = Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * y / tmp)));
            lat = lat * 180.0 / Math.PI;
            return new Point(lon, lat);
        }

        /// <summary>
        /// 给定经纬度，计算瓦片坐标
        /// </summary>
        /// <param name="zoom"></param>
        /// <param name="lnglat"></param>
        /// <returns></returns>
        static public Point ToTile(int zoom, Point lnglat) {
            // x is linear in longitude, and the integer part of each result is the tile index
            // while the fraction is the position inside that tile.
            double tmp = (double)(1 << zoom);
            double x = (lnglat.X + 180.0) / 360.0 * tmp;
            double y = ToTileY(zoom, lnglat.Y);
            return new Point(x, y);
        }
        /// <summary>
        /// 在目前的算法里，这个地区的瓦片类似Tan函数的切割方式
        /// </summary>
        /// <param name="zoom"></param>
        /// <param name="lat"></param>
        /// <returns></returns>
        static public double ToTileY(int zoom, double lat) {
            // Clamping to ±85 keeps tan and 1/cos finite, so the result stays just inside
            // 0..2^zoom. At zoom 0, latitude 0 gives 0.5.
            if (lat > 85.0) lat = 85.0;
            if (lat < -85.0) lat = -85.0;
            double tmp = (double)(1 << zoom);
            return ((1.0 - Math.Log(Math.Tan(Math2.ToRadians(lat)) + 1.0 / Math.Cos(Math2.ToRadians(lat))) / Math.PI) / 2.0) * tmp;
        }

        /// <summary>
        /// Both conversions compute 20 − n, so each is its own inverse; for example, level 5 and
        /// zoom 15 map to each other.
        /// </summary>
        static public int ZoomToLevl(int zoom) {
            return 18 - zoom + 2;
        }
        static public int LevelToZoom(int level) {
            return 18 - level + 2;
        }

        public void CalcTileYRange(int level, int xIndex, int zIndex, out int tileMinY, out int tileMaxY) {
            // The cache is cleared when it passes TileRangeMax, before the lookup, so a cleared
            // table simply recomputes the range.
            if (_hashTileRanges.Count > TileRangeMax) _hashTileRanges.Clear();

            Int64Handle handle = QuadTreeHandle.FormHandle(level, 0, zIndex, 0);
            TileYRangeUnit range = _hashTileRanges[handle];
            if (range != null) {
                tileMinY = range.tileMinY;
                tileMaxY = range.tileMaxY;
                return;
            }

            int zoom = LevelToZoom(level);
            // One block row spans grid Y from tileSize * BlockSize * zIndex to tileSize *
            // BlockSize * (zIndex + 1), and the two GridToEarth calls below turn these edges into
            // latitudes.
            int tileSize = MathUtil.IntPow(level);

            double maxY = 0;

            double minY = 0;
            Point lnglatTmp;
            double lng;

            lnglatTmp = EarthGridTransform.GridToEarth(0, tileSize * zIndex * BlockSize);
            lng = lnglatTmp.X;
            minY = lnglatTmp.Y;
            lnglatTmp = EarthGridTransform.GridToEarth(0, tileSize * (zIndex + 1) * BlockSize);
            lng = lnglatTmp.X;
            maxY = lnglatTmp.Y;

            // ToTileY falls as latitude rises, so the maxY edge gives the lower tile row.
            tileMinY = SystemHelper.ToInt(ToTileY(zoom, maxY));
            tileMaxY = SystemHelper.ToInt(ToTileY(zoom, minY));
            _hashTileRanges[handle] = new TileYRangeUnit(tileMinY, tileMaxY);
        }

        /// <summary>
        /// A null result is treated as "no data" by the callers.
        /// </summary>
        byte[] GetTileData(int zoom, int tx, int ty) {
            Int64Handle handle = QuadTreeHandle.FormHandle(zoom, tx, ty, 0);
            return _hashTileData[handle];
        }

        int[] GetTilePixel(int zoom, int tx, int ty) {
            var bitmap = GetTileBitmap(zoom, tx, ty);
            return bitmap == null ? null : bitmap.Pixels;
        }

        /// <summary>
        /// Decodes lazily from the raw bytes and caches the result. Missing or undecodable bytes
        /// give null, and because a failure is not cached, the decode is tried again on the next
        /// call.
        /// </summary>
        WriteableBitmapEx GetTileBitmap(int zoom, int tx, int ty) {
            if (_hashTileBitmap.Count > TilePixelMax) _hashTileBitmap.Clear();

            Int64Handle handle = QuadTreeHandle.FormHandle(zoom, tx, ty, 0);
            var bitmap = _hashTileBitmap[handle];

            if (bitmap != null)return bitmap;
            var imgData = GetTileData(zoom, tx, ty);
            if (imgData == null) return null;
            bitmap = WriteableBitmapEx.CreateFromBytes(imgData);
            if (bitmap == null)return null;//EX数据，至少是非法的图像数据
            _hashTileBitmap[handle] = bitmap;

            return bitmap;
        }
        //判断某个索引是否存在绘制过
        public bool IsBitmapLoaded(Int64Handle handle) {
            // Checks only the decoded-bitmap cache, not the raw data cache.
            return _hashTileBitmap.ContainsKey(handle);
        }

        bool ContainsTileData(int zoom, int tx, int ty) {
            Int64Handle handle = QuadTreeHandle.FormHandle(zoom, tx, ty, 0);
            return _hashTileData.ContainsKey(handle);
        }

        /// <summary>
        /// Later data for the same handle replaces the earlier data.
        /// </summary>
        public void AddTileData(Int64Handle handle, byte[] data) {
            lock (this) {
                if (_hashTileData.Count > TileDataMax) _hashTileData.Clear();
                _hashTileData[handle] = data;
            }
        }

        /// <summary>
        /// Null bitmaps are ignored, so they never clear or fill the cache.
        /// </summary>
        public void AddTileBitmap(Int64Handle handle, WriteableBitmapEx bitmap) {
            lock (this) {
                if (bitmap != null) {
                    if (_hashTileBitmap.Count > TilePixelMax) _hashTileBitmap.Clear();
                    _hashTileBitmap[handle] = bitmap;
                }
            }
        }

        /// <summary>
        /// One Mercator tile, by zoom and tile column and row, still to be fetched.
        /// </summary>
        internal class LoadUnit {
            public int Zoom;
            public int Tx;
            public int Ty;
            public LoadUnit(int zoom, int tx, int ty) {
                Zoom = zoom;
                Tx = tx;
                Ty = ty;
            }
        }

        /// <summary>
        /// The block's xIndex is used unchanged as the tile column, and an empty list means every
        /// tile the block needs has raw data.
        /// </summary>
        public List<LoadUnit> CalcOverlayUnits(int level, int xIndex, int zIndex) {
            int zoom = LevelToZoom(level);
            int minTileY, maxTileY;
            CalcTileYRange(level, xIndex, zIndex, out minTileY, out maxTileY);
            List<LoadUnit> list = new List<LoadUnit>();
            for (int y = minTileY; y <= maxTileY; y++) {
                if (!ContainsTileData(zoom, xIndex, y)) {
                    list.Add(new LoadUnit(zoom, xIndex, y));
                }
            }
            return list;
        }

        /// <summary>
        /// Fills, for each of the 256 pixel rows of a block, its latitude and its fractional
        /// Mercator tile Y, so both arrays must have at least BlockSize entries.
        /// </summary>
        static public void PrepareSrcTileYs(int level, int xIndex, int zIndex, double[] srcTileYs, double[] lats) {
            int tileSize = MathUtil.IntPow(level);
            int zoom = LevelToZoom(level);
            int gridStartY = BlockSize * tileSize * zIndex;
            int[] sizeRatios = new int[BlockSize];

            for (int i = 0; i < BlockSize; i++) {
                // Pixel row i sits tileSize grid units below the previous row.
                Point lnglatTmp = EarthGridTransform.GridToEarth(0, (gridStartY + i * tileSize));
                lats[i] = lnglatTmp.Y;
                //方法1：通过Y瓦片的计算方法方法得到
                srcTileYs[i] = ToTileY(zoom, lnglatTmp.Y);
                //方法2：通过栅格交叉计算得到
                sizeRatios[i] = SystemHelper.ToInt((srcTileYs[i] - Math.Floor(srcTileYs[i])) * BlockSize);
            }
        }

        const int BlockSizeLast = BlockSize - 1;

        /// <summary>
        /// Returns null while any covering tile is missing or fails to decode, so callers should
        /// fetch the units from CalcOverlayUnits and try again.
        /// </summary>
        public WriteableBitmapEx PrepareBlockBitmap(int level, int xIndex, int zIndex) {
            int zoom = LevelToZoom(level);
            int minTileY, maxTileY;
            CalcTileYRange(level, xIndex, zIndex, out minTileY, out maxTileY);

            //如果数据不全，放弃拼接画面
            for (int y = minTileY; y <= maxTileY; y++)
                if (!ContainsTileData(zoom, xIndex, y))
                    return null;

            //Ready
            double[] lats = new double[BlockSize];
            double[] srcTileYs = new double[BlockSize];
            // srcTileYs must be filled before CheckDataReady, which also decodes and caches every
            // tile the rows need.
            PrepareSrcTileYs(level, xIndex, zIndex, srcTileYs, lats);
            //检查所有数据是否都已经准备好，并且获取所有图层数据
            if (!CheckDataReady(srcTileYs, zoom, xIndex))
                return null;

            //开始绘制图像
            int lastTileY = -1;
            int[] srcPixels = null;
            var pixels = _resultBitmap.Pixels;

            // A tile's pixels are looked up again only when the row crosses into a new tile row.
            for (int i = 0; i < BlockSize; i++) {
                int tileY = SystemHelper.ToInt(srcTileYs[i]);
                if (lastTileY != tileY) {
                    lastTileY = tileY;
                    srcPixels = GetTilePixel(zoom, xIndex, lastTileY);
                }
                if (srcPixels != null) {
                    // The fractional tile position picks the source row, which is then multiplied
                    // by 256 to give an array offset. For example, 10.25 with tileY 10 gives row
                    // 64, which is offset 16384.
                    int srcIndex = SystemHelper.ToInt((srcTileYs[i] - tileY) * BlockSize) * BlockSize;
                    // Output rows are filled from the bottom up, so i = 0 lands on row 255.
                    int desIndex = (BlockSizeLast - i) * BlockSize;//自下而上
                    // Copies exactly one 256-pixel row, so decoded tiles must be at least 256x256.
                    Array.Copy(srcPixels, srcIndex, pixels, desIndex, BlockSize);
                }

            }
            _resultBitmap.CommitPixelUpdate();

            return _resultBitmap;
        }

        /// <summary>
        /// Visits each distinct tile row in order and fails on the first one that is missing or
        /// does not decode.
        /// </summary>
        bool CheckDataReady(double[] srcTileYs, int zoom, int xIndex) {
            int lastTileY = -1;

            for (int i = 0; i < BlockSize; i++) {
                int tileY = SystemHelper.ToInt(srcTileYs[i]);
                if (lastTileY != tileY) {
                    lastTileY = tileY;
                    int[] srcPixels = GetTilePixel(zoom, xIndex, lastTileY);
                    if (srcPixels == null) return false;
                }
            }
            return true;
        }
    }

}
