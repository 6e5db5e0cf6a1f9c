/*
 * Finds near-duplicate images and records them as key-to-duplicates mappings. FindDupImages builds
 * a colour grid per file, then repeatedly splits off a group whose centre cells match within
 * Tolerance, and compares grids fully only inside that group, which avoids comparing every pair of
 * files. Results can be written as "dup,key" lines; GetDefaultImageFile reads a file in that same
 * format once, caches it, and resolves a duplicate's name to its key file under a fixed directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Drawing;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;

using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Texture;


using FreeImageAPI;

namespace BelviTec
{
    class ImageDupResult
    {
        public readonly string KeyName;
        /// <summary>
        /// Names of images judged equal to KeyName; never includes KeyName itself.
        /// </summary>
        public HashSet<string> DupNames = new HashSet<string>();

        public ImageDupResult(string keyName)
        {
            this.KeyName = keyName;
        }
    }

    class ImageDupHelper
    {
        const int Tolerance = 4;
        const string DefaultImageSrcDir = @"D:\Temp\bim\dsw\z_global\src_image_建筑\";
        const string DefaultImageMapingFile = @"D:\Temp\bim\dsw\z_global\Image_建筑_DupMapping.txt";


        public static List<ImageDupResult> FindDupImages(string srcDir, List<string> fileNames, ILongTaskListener listener)
        {
            // Passing through a HashSet removes repeated file names before any grid is built.
            fileNames = new List<string>(new HashSet<string>(fileNames));
            List<ColorGrid> srcGrids = ColorGrid.FromFile(fileNames, listener);
            List<ImageDupResult> result = new List<ImageDupResult>();

            List<ColorGrid> srcRemainGrids = new List<ColorGrid>(srcGrids);
            int total = srcGrids.Count;
            int count = 0;
            while (srcRemainGrids.Count > 0)
            {
                List<ColorGrid> selectGrids;
                // PickOneGroup also removes unmatched leading grids from the list it is given, and
                // the remainder replaces srcRemainGrids for the next round.
                PickOneGroup(srcRemainGrids, out selectGrids, out srcRemainGrids);
                if (selectGrids.Count > 0)
                {
                    List<ImageDupResult> dupResults = FindDupImages(selectGrids);
                    result.AddRange(dupResults);
                    count += selectGrids.Count;
                }
                // Progress is reported every round, including rounds that found no group.
                if (listener != null)
                {
                    listener.OnProgress(null, new LongTaskEventArgs("寻找Dup", total, count));
                }
            }

            return result;
        }

        static void PickOneGroup(List<ColorGrid> srcGrids, out List<ColorGrid> selectGrids, out List<ColorGrid> remainGrids)
        {
            selectGrids = new List<ColorGrid>();
            remainGrids = new List<ColorGrid>();
            // Index of the centre cell used as a cheap first filter.
            int half = 8;

            // A single remaining grid cannot form a pair, so the loop ends with both outputs empty
            // and the outer caller's loop stops.
            while (srcGrids.Count > 1)
            {
                ColorGrid key = srcGrids[0];
                // The first grid is the key; every other grid is sorted into selected or remaining
                // by its centre colour alone.
                Color keyColor = key.Values[half, half];
                for (int i = 1; i < srcGrids.Count; i++)
                {
                    ColorGrid dst = srcGrids[i];
                    if (ColorCompare.IsNearEqual(keyColor, dst.Values[half, half], Tolerance))
                    {
                        selectGrids.Add(dst);
                    }
                    else
                    {
                        remainGrids.Add(dst);
                    }
                }
                if (selectGrids.Count > 0)
                {
                    selectGrids.Insert(0, key);
                    break;
                }
                else
                {
                    // A key with no centre match is dropped for good and the partition restarts
                    // from the next grid, so the remaining list built for it is discarded.
                    srcGrids.RemoveAt(0);
                    remainGrids.Clear();
                }
            }
        }

        static List<ImageDupResult> FindDupImages(List<ColorGrid> grids)
        {
            List<ImageDupResult> result = new List<ImageDupResult>();

            // Sorting by SuffixIndex makes the lowest-suffix image of a matching set the key.
            grids.Sort((a, b) => { return a.SuffixIndex.CompareTo(b.SuffixIndex); });

            HashSet<string> foundNames = new HashSet<string>();
            // Greedy: each grid not yet claimed becomes a key and claims every later unclaimed
            // grid it equals. With A≈B, B≈C but A not ≈ C, A claims B, and C then stands alone, so
            // C is not reported with B.
            for (int i = 0; i < grids.Count; i++)
            {
                ColorGrid src = grids[i];
                string srcName = src.Name;
                if (foundNames.Contains(srcName))
                    continue;

                foundNames.Add(srcName);
                ImageDupResult dupResult = new ImageDupResult(srcName);
                for (int j = i + 1; j < grids.Count; j++)
                {
                    ColorGrid cmp = grids[j];
                    if (foundNames.Contains(cmp.Name))
                        continue;

                    if (src.IsEqualTo(cmp, Tolerance))
                    {
                        dupResult.DupNames.Add(cmp.Name);
                        foundNames.Add(cmp.Name);
                    }

                }
                // Keys with no duplicates produce no result.
                if (dupResult.DupNames.Count > 0)
                {
                    result.Add(dupResult);
                }
            }

            return result;
        }

        public static void Test(string srcDir, string destDir, ILongTaskListener listener)
        {
            StorageHelper.CheckDir(ref srcDir);
            StorageHelper.CheckDir(ref destDir);
            StorageHelper.CreateDirTrunc(destDir);

            string[] fileNames = Directory.GetFiles(srcDir, "*.*");

            List<ImageDupResult> results = FindDupImages(srcDir, new List<string>(fileNames), listener);
            WriteDupNameFile(destDir, results);

            foreach (ImageDupResult result in results)
            {
                string keyName = result.KeyName;
                // File.Copy without overwrite, so the destination is truncated first.
                File.Copy(srcDir + keyName, destDir + keyName);
                string keyNameWithoutExt = Path.GetFileNameWithoutExtension(keyName);
                foreach (string dupName in result.DupNames)
                {
                    // Each duplicate is copied with its key's name (without extension) and an
                    // underscore as prefix, so it sorts beside its key.
                    File.Copy(srcDir + dupName, destDir + keyNameWithoutExt + "_" + dupName);
                }
            }
        }

        static void WriteDupNameFile(string destDir, List<ImageDupResult> results)
        {
            StorageHelper.CheckDir(ref destDir);
            string destFileName = destDir + "ImageDupMapping.txt";
            List<string> lines = new List<string>();
            foreach (ImageDupResult r in results)
            {
                string keyName = r.KeyName;
                foreach (string dupName in r.DupNames)
                {
                    // One line per duplicate, duplicate name first, key second, the format
                    // CreateDefaultDupFileMapping reads back.
                    lines.Add(dupName + "," + keyName);
                }
            }
            StorageHelper.WriteLinesToFile(lines, destFileName);
        }


        static Dictionary<string, string> CreateDefaultDupFileMapping()
        {
            List<string> lines = StorageHelper.ReadLinesFromFile(DefaultImageMapingFile);
            Dictionary<string, string> mapping = new Dictionary<string, string>();
            for (int i = 0; i < lines.Count; i++)
            {
                string[] items = lines[i].Split(new char[] { ',' });
                // Dictionary.Add throws if the same duplicate name appears on two lines.
                mapping.Add(items[0], items[1]);
            }
            return mapping;
        }
        /// <summary>
        /// Loaded on the first GetDefaultImageFile call and kept for the process, so later edits to
        /// the mapping file are not seen.
        /// </summary>
        static Dictionary<string, string> _defaultNameMapping = null;
        public static string GetDefaultImageFile(string srcFullFileName)
        {
            if (_defaultNameMapping == null)
            {
                _defaultNameMapping = CreateDefaultDupFileMapping();

            }
            // Only the file name is looked up, so the source directory does not matter.
            string name = Path.GetFileName(srcFullFileName);
            if (_defaultNameMapping.ContainsKey(name))
            {
                return DefaultImageSrcDir + _defaultNameMapping[name];
            }
            else
            {
                return "";
            }
        }

    }
}
