/*
 * String utilities for splitting file paths into directory, name and suffix, normalising paths,
 * cutting and wrapping text, splitting and padding strings, and formatting lengths and areas with
 * Chinese unit text. The public Extract methods route through ExtractPath, which splits once at
 * the last slash or backslash and then at the last dot of what follows. The two splitters differ
 * in trimming: SplitFilterEmpty keeps parts as they were, while FilterEmptyParts returns trimmed
 * parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralrarix.Kernel.Helper
{
    public class StringHelper
    {
        #region 分割文件路径

        /// <summary>
        /// Holds both separators so ExtractFinalDirectoryNamePart handles backslash and slash paths
        /// alike.
        /// </summary>
        private static char[] _dirSep = new[] { '\\', '/' };

        /// <summary>
        /// 找出文件夹分隔符'\'或'/'的位置
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>分隔符位数</returns>
        private static int FindFileSeperatorPos(string fullPath)
        {
            // LastIndexOf returns -1 when a character is absent, so the result is -1 only when
            // neither separator occurs.
            return Math.Max(fullPath.LastIndexOf('\\'), fullPath.LastIndexOf('/'));
        }

        /// <summary>
        /// 找出文件后缀的分隔符'.'的位置
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>分隔符位数</returns>
        private static int FindFileSuffixSeperatorPos(string fullPath)
        {
            // Called only on the file-name part, so dots in directory names never count as a
            // suffix.
            return fullPath.LastIndexOf('.');
        }

        /// <summary>
        /// 拆分完整路径
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <param name="path">路径部分, 如"G:/SCZ_data/"</param>
        /// <param name="fileName">文件名部分, 如"mydata"</param>
        /// <param name="suffix">后缀部分, 如".txt"</param>
        private static void ExtractPath(string fullPath, out string path, out string fileName, out string suffix)
        {
            // All three outputs start as empty strings, so null or empty input leaves them ""
            // rather than null.
            path = fileName = suffix = "";

            if (string.IsNullOrEmpty(fullPath))
            {
                return;
            }

            // 领取完整路径部分
            int fileSeperatorPos = FindFileSeperatorPos(fullPath);
            if (fileSeperatorPos >= 0)
            {
                // The directory keeps its trailing separator: "G:/data/my.file.txt" gives path
                // "G:/data/" and file name "my.file.txt" before the suffix step.
                path = fullPath.Substring(0, fileSeperatorPos + 1);
                fileName = fullPath.Substring(fileSeperatorPos + 1, fullPath.Length - fileSeperatorPos - 1);
            }
            else
            {
                fileName = fullPath;
            }

            // 去掉后缀
            int fileSuffixPos = FindFileSuffixSeperatorPos(fileName);
            // The last dot splits the name, so "my.file.txt" gives file name "my.file" and suffix
            // ".txt", with the dot included. A name such as ".cfg" gives an empty file name and
            // suffix ".cfg", and a path ending in a separator gives both empty.
            if (fileSuffixPos >= 0)
            {
                suffix = fileName.Substring(fileSuffixPos, fileName.Length - fileSuffixPos);
                fileName = fileName.Substring(0, fileSuffixPos);
            }
        }

        /// <summary>
        /// 提取文件的目录路径部分
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>路径部分, 如"G:/SCZ_data/"</returns>
        public static string ExtractDirectoryOnly(string fullPath)
        {
            string res;
            string tmpStr1;
            string tmpStr2;
            ExtractPath(fullPath, out res, out tmpStr1, out tmpStr2);

            return res;
        }

        /// <summary>
        /// 提取最末尾的目录名
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>最末尾的目录名</returns>
        public static string ExtractFinalDirectoryNamePart(string fullPath)
        {
            // Blank segments are dropped, so a trailing separator is ignored and "C:\a\b\" gives
            // "b". The last segment is returned whatever it is, so "C:\a\b.txt" gives "b.txt".
            var parts = SplitFilterEmpty(fullPath, _dirSep);
            if (parts == null || parts.Length == 0)
            {
                return "";
            }

            return parts[parts.Length - 1];
        }

        /// <summary>
        /// 提取文件名, 包括后缀
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>文件名, 如"mydata.txt"</returns>
        public static string ExtractFileName(string fullPath)
        {
            string tmpStr;
            string fileName;
            string res;
            ExtractPath(fullPath, out tmpStr, out fileName, out res);

            // Rejoins the two parts that ExtractPath separated, giving everything after the last
            // separator.
            return fileName + res;
        }

        /// <summary>
        /// 提取文件后缀部分
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>后缀部分, 如".txt"</returns>
        public static string ExtractFileSuffix(string fullPath)
        {
            string tmpStr1;
            string tmpStr2;
            string res;

            ExtractPath(fullPath, out tmpStr1, out tmpStr2, out res);
            return res;
        }

        /// <summary>
        /// 提取文件名, 但不包含后缀
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>文件名, 如"mydata"</returns>
        public static string ExtractFileNameWithoutSuffix(string fullPath)
        {
            string tmpStr1;
            string res;
            string tmpStr2;
            ExtractPath(fullPath, out tmpStr1, out res, out tmpStr2);

            return res;
        }

        /// <summary>
        /// 对路径进行标准化, 去掉两端的空格, 末尾添加'\'加以区分
        /// </summary>
        /// <param name="rawPath">原始路径</param>
        /// <returns>标准化路径</returns>
        public static string RegulatePath(string rawPath)
        {
            if (string.IsNullOrEmpty(rawPath))
            {
                return "";
            }

            string tmpPath = rawPath;
            char sep = '\\';
            if (rawPath.ToLower().IndexOf("http://") >= 0 || rawPath.ToLower().IndexOf("https://") >= 0)
            {
                tmpPath = tmpPath.Replace('\\', '/');
                sep = '/';
            }
            else
            {
                tmpPath = tmpPath.Replace('/', '\\');
            }

            // Trimming happens after the separator swap and affects only the ends, so " data/sub "
            // becomes "data\sub\".
            tmpPath = tmpPath.Trim();
            // A trailing separator is appended whenever it is missing.
            if (tmpPath[tmpPath.Length - 1] != sep)
            {
                tmpPath = tmpPath + sep;
            }

            return tmpPath;
        }
        #endregion

        /// <summary>
        /// 提取字符串的第一行
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <returns>字符串的第一行</returns>
        public static string ExtractFirstLine(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            // Splitting on either '\r' or '\n' handles "\r\n", "\n" and "\r" line endings.
            // "a\r\nb" gives "a", and text that starts with a line break gives "".
            var arr = str.Split('\r', '\n');
            if (arr != null && arr.Length > 0)
            {
                return arr[0];
            }

            return str;
        }

        /// <summary>
        /// 切掉一个字符串的尾部
        /// </summary>
        /// <param name="src">原始字符串</param>
        /// <param name="lastPart">要被切掉的尾部</param>
        /// <returns>被切掉尾部后的字符串</returns>
        public static string CutLastPart(string src, string lastPart)
        {
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(lastPart))
            {
                return src;
            }

            // The cut happens at the last occurrence even when it is not at the end: cutting
            // ".txt" from "a.txt.bak" gives "a". If lastPart is absent, src is returned unchanged.
            int pos = src.LastIndexOf(lastPart);
            if (pos >= 0)
            {
                src = src.Substring(0, pos);
            }

            return src;
        }

        /// <summary>
        /// 将一个字符串变成带换行的多行字符串, 便于控件展示
        /// </summary>
        /// <param name="srcStr">原始字符串</param>
        /// <param name="charMaxPerline">每行最大字符数</param>
        /// <returns>带换行的多行字符串</returns>
        public static string ToMultipleLines(string srcStr, int charMaxPerline = 32)
        {
            if (string.IsNullOrEmpty(srcStr))
            {
                return null;
            }

            // When the length is an exact multiple, lineCount is one more than needed and the loop
            // breaks on the empty chunk. A length of 70 with 32 per line gives chunks of 32, 32
            // and 6; a length of 64 stops after two chunks.
            var lineCount = srcStr.Length / charMaxPerline + 1;
            // Strings shorter than charMaxPerline come back unchanged with no line break. Any
            // longer string ends with "\r" after its last chunk.
            if (lineCount <= 1)
            {
                return srcStr;
            }

            var builder = new StringBuilder();
            for (var iii = 0; iii < lineCount; iii++)
            {
                var charPerline = iii * charMaxPerline;
                var char2Combine = Math.Min(charMaxPerline, srcStr.Length - charPerline);
                if (char2Combine <= 0)
                {
                    break;
                }

                var s = srcStr.Substring(charPerline, char2Combine);
                builder.Append(s + "\r");
            }

            return builder.ToString();
        }

        /// <summary>
        /// 将字符串进行截取
        /// </summary>
        /// <param name="srcStr">原始字符串</param>
        /// <param name="maxCharCount">最大字符数</param>
        /// <param name="maxLineCount">最大行数</param>
        /// <returns>截取后的字符串</returns>
        public static string ReduceSize(string srcStr, int maxCharCount, int maxLineCount)
        {
            if (string.IsNullOrEmpty(srcStr))
            {
                return null;
            }

            // Characters are cut first and lines second, so both limits hold. With maxCharCount
            // 10, "abc\ndefghijk" keeps "abc\ndefghi", and a maxLineCount of 1 then yields
            // "abc\r".
            if (maxCharCount < srcStr.Length)
            {
                srcStr = srcStr.Substring(0, maxCharCount);
            }

            // The text is reread through a StreamReader over its UTF-8 bytes so that ReadLine can
            // split on "\r", "\n" or "\r\n". Each kept line is rejoined with "\r", so a non-empty
            // result always ends with "\r".
            var reader = new StreamReader(new MemoryStream(EncodingHelper.GetUtf8Bytes(srcStr)), Encoding.UTF8);
            var resSb = new StringBuilder();
            for (var iii = 0; iii < maxLineCount; iii++)
            {
                var tmpStr = reader.ReadLine();
                if (tmpStr == null)
                {
                    break;
                }

                resSb.Append(tmpStr + "\r");
            }

            return resSb.ToString();
        }

        /// <summary>
        /// 按分隔拆分字符串, 并过滤掉空段
        /// </summary>
        /// <param name="src">原始字符串</param>
        /// <param name="separator">分隔符</param>
        /// <returns>拉成List对象</returns>
        public static string[] SplitFilterEmpty(string src, char[] separator)
        {
            if (string.IsNullOrEmpty(src))
            {
                return null;
            }

            // Without separators, the whole string becomes a single-element array.
            if (separator == null || separator.Length == 0)
            {
                return new List<string>{src}.ToArray();
            }

            var parts = src.Split(separator);
            var resList = new List<string>();
            if (parts != null && parts.Length > 0)
            {
                foreach (var part in parts)
                {
                    // Whitespace-only parts are dropped but kept parts are not trimmed: "a; ;b"
                    // gives "a" and "b", while "a; b" gives "a" and " b". Input made only of
                    // separators gives an empty array, not null.
                    if (!string.IsNullOrEmpty(part.Trim()))
                    {
                        resList.Add(part);
                    }
                }
            }

            return resList.ToArray();
        }

        /// <summary>
        /// 将源字符串按照指定分隔部分分割, 并找出分割符的位置, 忽略大小写
        /// </summary>
        /// <param name="src">源字符串</param>
        /// <param name="split">分割符</param>
        /// <param name="partBefore">前部分字符串</param>
        /// <param name="partAfter">后部分字符串</param>
        /// <returns>是否拆分成功</returns>
        public static bool SplitNoCase(string src, string split, out string partBefore, out string partAfter)
        {
            // Both strings are lower-cased for the search, so the first match in any letter case
            // is used. Both halves are trimmed, so "Name = Value" split at "=" gives "Name" and
            // "Value".
            split = split.ToLower();
            var pos = src.ToLower().IndexOf(split);
            if (pos >= 0)
            {
                partBefore = src.Substring(0, pos).Trim();
                partAfter = src.Substring(pos + split.Length, src.Length - pos - split.Length).Trim();
                return true;
            }

            partAfter = partBefore = "";
            return false;
        }

        /// <summary>
        /// 在字符串的前部用“指定字符”填充, 使其长度不短于指定值
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <param name="fillChar">指定字符</param>
        /// <param name="maxLen">指定长度</param>
        /// <returns>填充后字符串</returns>
        public static string FillPrefixChar(string str, char fillChar, int maxLen)
        {
            var res = str;

            // Longer strings are cut to their first maxLen characters rather than left as they
            // are: "12345" with length 3 gives "123". "7" padded with '0' to 3 gives "007".
            if (res.Length >= maxLen)
            {
                return res.Substring(0, maxLen);
            }

            while (res.Length < maxLen)
            {
                res = fillChar + res;
            }

            return res;
        }

        /// <summary>
        /// 在字符串的尾部用“指定字符”填充, 使其长度不短于指定值
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <param name="fillChar">指定字符</param>
        /// <param name="maxLen">指定长度</param>
        /// <returns>填充后字符串</returns>
        public static string FillSuffixChar(string str, char fillChar, int maxLen)
        {
            var res = str;

            // Same rule as FillPrefixChar, but padding goes at the end: "7" with '0' and 3 gives
            // "700".
            if (res.Length >= maxLen)
            {
                return res.Substring(0, maxLen);
            }


            while (res.Length < maxLen)
            {
                res += fillChar;
            }

            return res;
        }

        /// <summary>
        /// 过滤掉字符串数组中的空项, 同时尝试trim
        /// </summary>
        /// <param name="partsRaw">原始字符串数组</param>
        /// <returns>处理后的字符串数组</returns>
        public static List<string> FilterEmptyParts(string[] partsRaw)
        {
            if (partsRaw == null)
            {
                return new List<string>();
            }

            var resList = new List<string>();
            foreach (var partRaw in partsRaw)
            {
                // Unlike SplitFilterEmpty, kept parts are returned trimmed; null input gives an
                // empty list, not null.
                var partTrimmmed = partRaw.Trim();
                if (!string.IsNullOrEmpty(partTrimmmed))
                {
                    resList.Add(partTrimmmed);
                }
            }

            return resList;
        }

        /// <summary>
        /// 格式化长度
        /// </summary>
        /// <param name="len">长度</param>
        /// <param name="invalidAsEmpty">无效输入是否返回空字符串</param>
        /// <returns>格式化后长度字符串</returns>
        public static string FormatLengthString(double len, bool invalidAsEmpty = true)
        {
            // Zero or negative lengths give "" only when invalidAsEmpty is true; otherwise they
            // fall into the metre branch. Values below 1000 get two decimals, and values below
            // 10000 one decimal, so 1500 gives "1500.0米". From 10000 up the value is shown in
            // kilometres with two decimals, so 25000 gives "25.00公里".
            if (len <= 0 && invalidAsEmpty)
            {
                return "";
            }

            if (len < 1000)
            {
                return string.Format("{0:0.00}米", len);
            }

            if (len < 10000)
            {
                return string.Format("{0:0.0}米", len);
            }

            return string.Format("{0:0.00}公里", len*0.001);
        }

        /// <summary>
        /// 格式化面积
        /// </summary>
        /// <param name="area">长度</param>
        /// <param name="invalidAsEmpty">无效输入是否返回空字符串</param>
        /// <returns>格式化后长度字符串</returns>
        public static string FormatAreaString(double area, bool invalidAsEmpty = true)
        {
            if (area <= 0 && invalidAsEmpty)
            {
                return "";
            }

            if (area < 10000)
            {
                return string.Format("{0:0.0}平方米", area);
            }

            if (area < 1000000)
            {
                // The cast to int drops the fraction before formatting, so 12345.9 shows as
                // "12345平方米".
                return string.Format("{0:0.}平方米", (int) area);
            }

            if (area < 100000000)
            {
                // From one to one hundred square kilometres three decimals are shown, so 2500000
                // gives "2.500平方公里"; larger areas get one decimal.
                return string.Format("{0:0.000}平方公里", area*0.000001);
            }

            return string.Format("{0:0.0}平方公里", area * 0.000001);
        }

        public static double[] ParseDouble(string str, char[] sep, int count)
        {
            // The result always has count entries. Missing parts, and parts that double.Parse
            // rejects, stay 0: "1.5,x,3" split on ',' with count 4 gives 1.5, 0, 3, 0. Parsing
            // follows the current culture.
            var ret = new double[count];
            var arr = str.Split(sep);
            if (arr != null)
            {
                count = Math.Min(count, arr.Length);
                for (var iii = 0; iii < count; iii++)
                {
                    var temp = arr[iii];
                    try
                    {
                        ret[iii] = double.Parse(temp);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return ret;
        }


        public static float[] ParseFloat(string str, char[] sep, int count)
        {
            // Same scheme as ParseDouble, using float.Parse for each part.
            var ret = new float[count];
            var arr = str.Split(sep);
            if (arr != null)
            {
                count = Math.Min(count, arr.Length);
                for (var iii = 0; iii < count; iii++)
                {
                    var temp = arr[iii];
                    try
                    {
                        ret[iii] = float.Parse(temp);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return ret;
        }

        public static int[] ParseInt(string str, char[] sep, int count)
        {
            var ret = new int[count];
            var arr = str.Split(sep);
            if (arr != null)
            {
                count = Math.Min(count, arr.Length);
                for (var iii = 0; iii < count; iii++)
                {
                    var temp = arr[iii];
                    // No exception is caught here; converting each part is left entirely to
                    // SystemHelper.ToInt.
                    ret[iii] = SystemHelper.ToInt(temp);
                }
            }

            return ret;
        }

    }
}
