/*
 * Converts NUL-terminated UTF-8 strings from native memory into .NET strings through one shared
 * 2048-byte buffer, and includes a byte-level check of UTF-8 structure.
 */
using System.Text;

namespace Ralrarix.ExtData.Osg
{
    internal partial class OsgStringHelper
    {
        #region 属性

        /// <summary>
        /// 字节缓存数组
        /// <remarks>一个漫游中的所有压缩包名字的总长度不会超过2048</remarks>
        /// </summary>
        public static readonly byte[] Bytes = new byte[2048];

        #endregion

        #region 方法

        public static unsafe string ConvertUtf8String(byte* pUtf8String)
        {
            // The lock serializes use of the shared Bytes buffer, so concurrent callers cannot
            // overwrite each other's bytes before decoding.
            lock (Bytes)
            {
                if (pUtf8String == (byte*)0)
                {
                    return "";
                }

                int n;
                // Copying stops at the first zero byte or after 2048 bytes, whichever comes first;
                // for example, bytes 41 42 00 give n = 2. Longer strings are cut at 2048 bytes.
                for (n = 0; n < Bytes.Length; n++)
                {
                    var c = pUtf8String[n];
                    if (c == 0)
                    {
                        break;
                    }
                    Bytes[n] = c;
                }

                return Encoding.UTF8.GetString(Bytes, 0, n);
            }
        }

        /// <summary>
        /// Checks that the first length bytes form well-structured UTF-8 sequences. The number of
        /// leading 1 bits in a lead byte gives the sequence length, 2 to 6, and that many minus one
        /// following bytes must match 10xxxxxx. For example, 0xE4 starts a 3-byte sequence that
        /// needs two continuation bytes. An unfinished sequence at the end gives false.
        /// </summary>
        private static bool IsUtf8(byte[] str, int length)
        {
            var i = 0;
            byte nBytes = 0;

            while (i < length)
            {
                var chr = str[i];
                if (nBytes == 0)
                {
                    if ((chr & 0x80) != 0)
                    {
                        while ((chr & 0x80) != 0)
                        {
                            chr <<= 1;
                            nBytes++;
                        }

                        if (nBytes < 2 || nBytes > 6)
                        {
                            return false;
                        }
                        nBytes--;
                    }
                }
                else
                {
                    if ((chr & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    nBytes--;
                }

                i++;
            }

            if (nBytes != 0)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
