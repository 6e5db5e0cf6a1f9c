/*
 * Thin wrappers over .NET Encoding for converting between strings, UTF-8 bytes, GB2312 bytes and
 * UTF-16LE bytes.
 */
using System.Text;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    /// 编码辅助类(UTF-8与GB2312)
    /// </summary>
    public static class EncodingHelper
    {
        private static Encoding Gb2312
        {
            // The encoding is looked up again on every access rather than being cached.
            get { return Encoding.GetEncoding("GB2312"); }
        }

        /// <summary>
        /// 字符串转成UTF-8字节
        /// </summary>
        public static byte[] GetUtf8Bytes(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// UTF-8字节的前count个字节转成字符串
        /// </summary>
        public static string GetUtf8String(byte[] data, int count)
        {
            // Decoding always starts at index 0; count must not exceed data.Length.
            return Encoding.UTF8.GetString(data, 0, count);
        }

        /// <summary>
        /// GB2312字节转成字符串
        /// </summary>
        public static string DecodingGb2String(byte[] data)
        {
            return Gb2312.GetString(data);
        }

        /// <summary>
        /// GB2312字节转成Unicode(UTF-16LE)字节
        /// </summary>
        public static byte[] Gb2Unicode(byte[] data)
        {
            // The output is UTF-16LE, two bytes per character for characters in the Basic
            // Multilingual Plane.
            return Encoding.Convert(Gb2312, Encoding.Unicode, data);
        }

        /// <summary>
        /// 字符串转成GB2312字节
        /// </summary>
        public static byte[] UnicodeString2GbBytes(string str)
        {
            return Gb2312.GetBytes(str);
        }
    }
}
