/*
 * Reads strings from native functions through one shared 2048-byte static buffer, locked so one
 * thread uses it at a time. ReadString has the native function fill the buffer and measures it up
 * to the first zero byte. It decodes as UTF-8 when IsUtf8 accepts the bytes and otherwise as code
 * page 936.
 */
using System.Text;

namespace FbxReadNet
{
    class FbxStringHelper
    {
        public readonly static byte[] Bytes = new byte[1024 * 2];

        /// <summary>
        /// Copies bytes until a zero byte or 2048 bytes into Bytes, then decodes them as UTF-8. The
        /// lock is re-entrant, so the nested call from ReadString does not block.
        /// </summary>
        unsafe public static string ConvertUtf8String(byte* pUtf8String)
        {
            lock (Bytes)
            {
                if (pUtf8String == null) return "";
                int index = 0;
                while (index < Bytes.Length)
                {
                    byte b = pUtf8String[index];
                    if (b == 0) break;
                    Bytes[index] = b;
                    index++;
                }
                return Encoding.UTF8.GetString(Bytes, 0, index);
            }
        }

        /// <summary>
        /// 由原生函数把字符串写入共享缓冲区再读出; 不是UTF8编码时按GB2312(936)解码
        /// </summary>
        unsafe public static string ReadString(DelegateReadBufferString readFunc, void* pObj)
        {
            lock (Bytes)
            {
                fixed (byte* pBytes = Bytes)
                {
                    readFunc(pObj, pBytes, Bytes.Length);

                    int length = 0;
                    while (length < Bytes.Length && Bytes[length] != 0) length++;
                    if (IsUtf8(Bytes, length)) return ConvertUtf8String(pBytes);
                    // On .NET Core and later, code page 936 needs CodePagesEncodingProvider
                    // registered, or GetEncoding throws.
                    return Encoding.GetEncoding(936).GetString(Bytes, 0, length);
                }
            }
        }

        /// <summary>
        /// Counts a lead byte's high 1-bits as the sequence length and accepts 2 to 6, then
        /// requires that many minus one bytes of form 10xxxxxx. For example, E4 B8 AD passes, a
        /// lone 0x80 fails, and a sequence cut off at the end fails. ASCII or empty input passes.
        /// </summary>
        private static bool IsUtf8(byte[] str, int length)
        {

            int encoding = 0;               //  编码
            for (int i = 0; i < length; i++)
            {
                byte b = str[i];      //  从第一个字节开始
                if (encoding == 0)
                {
                    if ((b & 0x80) != 0)
                    {
                        while ((b & 0x80) != 0)//  如果第一个字节 & 0x80 != 0
                        {
                            b <<= 1; //  将第一个字节左移一位
                            encoding++;
                        }
                        if (encoding < 2 || encoding > 6)//  编码值小于 2 或 大于 6
                            return false; //  不是UTF8编码
                        encoding--;
                    }
                }
                else
                {
                    if ((b & 0xC0) != 0x80)//后续字节 & 0xC0 != 0x80
                        return false;//  不是UTF8编码
                    encoding--;
                }
            }

            return encoding == 0;
        }
    }
}
