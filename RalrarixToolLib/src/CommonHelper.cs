/*
 * These are independent static and instance helpers. One delta-encodes an int array, a pair writes
 * and reads compressed camelCase JSON through StorageHelper, another finds subdirectories that
 * directly contain matching files, and a buffer collects log lines and writes them to a file.
 * Others load geometries and attribute tables from SHP or MIF files, and format elapsed and
 * estimated remaining time. State is kept only inside LogHelper (buffered lines and target path)
 * and LongTaskTimeHelper (start time and flags). LongTaskTimeHelper.Start must run before
 * GetUsedTimeString returns any text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.GeoData;
using Ralrarix.Database;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Geometry = Ralrarix.GeoData.Geometry;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;
using System.Drawing;
using Newtonsoft.Json.Serialization;
using Ralrarix.GeoData.Exchange;

namespace Ralrarix.ToolLib
{
    public class CommonHelper
    {
        /// <summary>
        /// Keeps the first element and replaces each later one with its difference from the
        /// previous input value, so {5, 8, 8, 12} becomes {5, 3, 0, 4}. Summing the result from the
        /// left gives the input back. The input array is not changed, and an empty array throws
        /// when element 0 is read.
        /// </summary>
        public static int[] CompressOnePassIntArray(int[] vals)
        {
            int len = vals.Length;
            int[] valDiffs = new int[len];

            valDiffs[0] = vals[0];
            for (int i = 1; i < len; i++)
            {
                valDiffs[i] = vals[i] - vals[i - 1];
            }
            return valDiffs;
        }

        /// <summary>
        /// 将数据写入文件，压缩后保存
        /// （比直接保存到Json更紧凑，并减少空白字符）
        /// </summary>
        public static void WriteJsonToFile(string destFileName, Object dataObject)
        {
            var jsonSetting = new Newtonsoft.Json.JsonSerializerSettings();
            // Property names are written in camelCase rather than as declared.
            jsonSetting.ContractResolver = new CamelCasePropertyNamesContractResolver();
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(dataObject, jsonSetting);
            var jsonStringContents = System.Text.Encoding.UTF8.GetBytes(jsonString);
            // The UTF-8 bytes are compressed before writing, so the file on disk is not plain JSON
            // text; ReadJsonFromFile undoes this with Uncompress.
            var compressedContents = StorageHelper.Compress(jsonStringContents);
            StorageHelper.WriteFileData(destFileName, compressedContents, true);
        }

        /// <summary>
        /// 重指定文件读取JSON信息，并反序列化后填充数据
        /// 兼容压缩和不压缩两种
        /// </summary>
        public static T ReadJsonFromFile<T>(string srcJsonFile)
        {
            // Any failure is caught and turned into default(T), whether the file is missing,
            // decompression fails or the JSON is invalid. Callers get null for reference types and
            // cannot tell a failure from a file whose JSON is null.
            try
            {
                //兼容压缩json
                var srcBytes = StorageHelper.ReadFileData(srcJsonFile);
                // Undoes the compression from WriteJsonToFile before the bytes are decoded as
                // UTF-8.
                srcBytes = StorageHelper.Uncompress(srcBytes);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(srcBytes));
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }

    public class DirectoryHelper
    {
        /// <summary>
        /// 扫描目录中的含有osgb文件的子目录
        /// </summary>
        public static string[] GetNonEmptyOsgbSubDirs(string srcDataDir, ILongTaskListener listener = null)
        {
            // Same as GetNonEmptySubDirs with the pattern fixed to "*.osgb".
            return GetNonEmptySubDirs(srcDataDir, "*.osgb", listener);
        }


        /// <summary>
        /// Checks only the immediate subdirectories of srcDataDir, and only files directly inside
        /// each one. The result keeps the order that Directory.GetDirectories returned.
        /// </summary>
        public static string[] GetNonEmptySubDirs(string srcDataDir, string filePattern, ILongTaskListener listener = null)
        {
            //要找到含有指定类型文件的缓存目录
            var rawCacheDirs = Directory.GetDirectories(srcDataDir);
            var cacheDirs = new List<string>();
            int count = rawCacheDirs.Length;
            for (int i = 0; i < rawCacheDirs.Length; ++i)
            {
                // Progress is reported only for scans of more than 4096 subdirectories, and then
                // only on every tenth one; 5000 subdirectories give 500 calls.
                if (listener != null && count > 4096 && i % 10 == 0)
                    listener.OnProgress(null, new LongTaskEventArgs("扫描目录信息", count, i, ""));

                // A null or empty pattern falls back to "*.osgb".
                if (Directory.GetFiles(rawCacheDirs[i], String.IsNullOrEmpty(filePattern) ? "*.osgb" : filePattern).Length > 0)
                    cacheDirs.Add(rawCacheDirs[i]);
            }

            return cacheDirs.ToArray();
        }
    }

    /// <summary>
    /// 让日志信息保存到文本文件
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// 批量执行时，存放若干分日志到一个文件
        /// </summary>
        public string DestFile;
        /// <summary>
        /// Lines collect here until FlushToFile. Flushing does not empty the list, so the same
        /// lines are passed again to a later flush unless Clear is called.
        /// </summary>
        private List<String> _lines = new List<string>();

        public void Clear()
        {
            // Clear also resets DestFile, so a path must be set again before the next flush writes
            // anything.
            _lines.Clear();
            DestFile = "";
        }

        public void AppendLine(string line)
        {
            _lines.Add(line);
        }

        public void AppendLines(List<string> lines)
        {
            _lines.AddRange(lines);
        }

        /// <summary>
        /// 将日志行写入到文件
        /// </summary>
        public void FlushToFile()
        {
            // Returns without writing when there are no lines or no destination path.
            if (_lines.Count <= 0) return;

            if (String.IsNullOrEmpty(DestFile))
                return;

            StorageHelper.WriteLinesToFile(_lines, DestFile);
        }
    }

    public class GisFileHelper
    {
        #region  public
        /// <summary>
        /// 从矢量文件中导入几何图形和属性表（暂时支持SHP，MIF）
        /// </summary>
        public static bool ReadGeometries(string srcFile,out List<Geometry> resultGeometrySet, out MemoryDataTable resultAttrTable, List<String> fieldNames = null)
        {
            // Chooses the reader by extension: ".shp" goes to ReadShp and ".mif" to ReadMif. Any
            // other extension returns false, leaving an empty geometry list and a null attribute
            // table.
            resultGeometrySet = null;
            resultAttrTable = null;
            resultGeometrySet = new List<Geometry>();
            // ToLower makes the match case-insensitive, so "ROADS.SHP" is read as a shapefile.
            string srcFileExtLower = Path.GetExtension(srcFile).ToLower();

            int outCoordType = 0;
            if (".shp" == (srcFileExtLower))
            {
                return ReadShp(srcFile, out resultGeometrySet, out resultAttrTable, fieldNames);
            }
            else if (".mif" == (srcFileExtLower))
            {
                return ReadMif(srcFile, out resultGeometrySet, out outCoordType, out resultAttrTable);
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region  private
        /// <summary>
        /// 从shapefile读取
        /// </summary>
        private static bool ReadShp(string srcShpFile, out List<Geometry> resultGeometrySet, out MemoryDataTable resultAttrTable, List<String> fieldNames = null)
        {
            // Both outputs start null, and a new list is created before reading, so on failure the
            // caller gets that list and a null table.
            resultGeometrySet = null;
            resultAttrTable = null;

            resultGeometrySet = new List<Geometry>();
            ShpImport shpTool = new ShpImport();
            if (!shpTool.ReadGeoData(srcShpFile, resultGeometrySet))
                return false;

            resultAttrTable = shpTool.ReadAttrData(srcShpFile);
            // Success also needs the attribute table to be read; geometry alone is not enough.
            // resultGeometrySet cannot be null at this point.
            return (resultAttrTable != null) && (resultGeometrySet != null);
        }

        private static bool ReadMif(string srcMifFile, out List<Geometry> resultGeometrySet, out int coordType, out MemoryDataTable resultAttrTable)
        {
            resultGeometrySet = null;
            resultAttrTable = null;

            resultGeometrySet = new List<Geometry>();
            MifImport mifTool = new MifImport();
            // Same flow as ReadShp, except the reader also returns a coordinate type through
            // coordType.
            if (!mifTool.ReadGeoData(srcMifFile, resultGeometrySet, out coordType))
                return false;

            resultAttrTable = mifTool.ReadAttrData(srcMifFile);
            return (resultAttrTable != null) && (resultGeometrySet != null);
        }
        #endregion
    }

    /// <summary>
    /// 用于评估耗时的工具
    /// </summary>
    public class LongTaskTimeHelper
    {
        /// <summary>
        /// These are set by Start; before that _isUseTime is false and GetUsedTimeString returns an
        /// empty string.
        /// </summary>
        private DateTime _startTime;
        private bool _isUseTime;
        private bool _isUseLeftTime;

        public void Start(bool isUseLeftTime)
        {
            _isUseTime = true;
            _isUseLeftTime = isUseLeftTime;
            // Wall-clock reference for all later readings; calling Start again restarts the
            // timing.
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// 获取用时及剩余时间
        /// </summary>
        public string GetUsedTimeString(int total, int current)
        {
            if (!_isUseTime)
                return "";

            var timeUsed = DateTime.Now - _startTime;
            string timeInfo = "用时 " + FormatTimeString(timeUsed);

            if (_isUseLeftTime)
            {
                //计算预计剩余时间，当用时超过20秒才考虑估算
                if (timeUsed.TotalSeconds > 20 && current>=10)
                {
                    // Straight-line estimate from the time per item so far. Using 30 s for 10 of
                    // 40 items gives 30000 × 30 / 10 = 90000 ms, which shows as "1分" because only
                    // one part is allowed. The check current >= 10 also rules out dividing by
                    // zero.
                    double left = timeUsed.TotalMilliseconds * ((double)(total - current) / current);
                    // Remaining times of 5 s or less are not shown.
                    if (left > 5000)
                    {
                        var timeInfoLeft = FormatTimeString(new TimeSpan((long)(left * TimeSpan.TicksPerMillisecond)),maxPartCount:1);
                        timeInfo += "  剩余 " + timeInfoLeft;
                    }
                }
                else
                {
                    // Until an estimate is possible, shows a rough progress of 10% per finished
                    // item, capped at 95%, and only when total exceeds 20; current 4 shows "40%".
                    // This branch also runs after 20 s if fewer than 10 items are done.
                    if(total>20)
                        timeInfo += " 正在评估剩余时间 " + Math.Min(95, current * 10).ToString() + "%";
                }
            }

            // The leading space lets the result be appended straight onto another message.
            return " " + timeInfo;
        }

        /// <summary>
        /// Writes hours, minutes and seconds in that order, stopping after maxPartCount parts.
        /// Minutes appear whenever hours are nonzero, even as "0分", and 0 s gives "0秒".
        /// TimeSpan.Hours ignores whole days, so 25 hours shows "1小时". With the default limit, 1 h
        /// 0 min 5 s gives "1小时0分5秒"; with a limit of 1 it gives "1小时".
        /// </summary>
        public static string FormatTimeString(TimeSpan timeUsed, int maxPartCount=3)
        {
            string result = "";
            //小时，分钟，秒不超过指定的数量
            int usedPart = 0;
            if (timeUsed.Hours > 0 && usedPart<maxPartCount)
            {
                result += timeUsed.Hours.ToString() + "小时";
                usedPart++;
            }
            if (timeUsed.Hours > 0 || timeUsed.Minutes > 0)
            {
                if (usedPart < maxPartCount)
                {
                    result += timeUsed.Minutes.ToString() + "分";
                    usedPart++;
                }
                
            }
            if (usedPart < maxPartCount)
            {
                result += timeUsed.Seconds.ToString() + "秒";
                usedPart++;
            }

            return result;
        }
    }
}
