/*
 * Reads a zero-terminated string from a native callback into a stack buffer and decodes it as
 * either UTF-8 or GBK.
 */
using System.Text;

namespace Ralrarix.ExtData.Osg
{
    internal partial class OsgStringHelper
    {
        #region 方法

        /// <summary>
        /// 通过原生回调读取第index个字符串（以0结尾，缓存2048字节）
        /// 非UTF-8的名字按GBK(936)解码
        /// </summary>
        public static unsafe string ReadString(DelegateReadBufferString fn, uint index, void* pObj)
        {
            const int bufferLen = 2048;
            byte* pBuffer = stackalloc byte[bufferLen];
            // Keeps the result empty if the callback writes nothing.
            pBuffer[0] = 0;
            fn(pObj, index, pBuffer, bufferLen);
            // Forcing the last byte to zero bounds the scan below, so at most 2047 bytes are read.
            pBuffer[bufferLen - 1] = 0;

            int n = 0;
            while (pBuffer[n] != 0)
            {
                n++;
            }
            var str = new byte[n];
            for (int i = 0; i < n; i++)
            {
                str[i] = pBuffer[i];
            }

            if (IsUtf8(str, n))
            {
                return ConvertUtf8String(pBuffer);
            }
            return Encoding.GetEncoding(936).GetString(str, 0, n);
        }

        #endregion
    }
}
