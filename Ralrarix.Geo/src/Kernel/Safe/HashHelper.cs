/*
 * Turns a string into a Base64 token, and checks a string against such a token, using the key
 * bytes in _cryptoKeys. GenerateToken first reduces the string to one byte per key in
 * GetCryptoArray. PackResult then hides those bytes at offset 32 of a 64-byte random buffer, each
 * masked by two of the buffer's own random bytes. VerifyToken recomputes the digest and compares
 * it through the same masks, which travel inside the token. As a result the same input gives a
 * different token on each call, yet each of them verifies. SignCountHelper and SignHelper build on
 * it.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Ralrarix.Kernel.Safe
{
    class HashHelper
    {
        /// <summary>
        /// The length of this array sets the digest length. VerifyToken reads exactly four digest
        /// bytes, so the token format relies on four entries here.
        /// </summary>
        private byte[] _cryptoKeys = new byte[] { 1, 2, 3, 4 };

        public HashHelper()
        {
        }

        /// <summary>
        /// Reduces modulo 255, so non-negative input maps to 0..254. Example: 300 gives 45.
        /// </summary>
        private byte ModFunc(int val)
        {
            return ((byte)(val % 255));
        }

        /// <summary>
        /// Makes two passes and returns one byte per input byte. First, each byte is multiplied by
        /// the key at its position, cycling through the keys, and reduced. Second, every byte is
        /// multiplied by a single key chosen from the sum of the raw input and reduced again.
        /// </summary>
        private List<byte> TransfromNumberArray(byte[] src, byte[] keys)
        {
            int keyLen = keys.Length;

            List<byte> result = new List<byte>();

            int sum = 0;

            int srcCount = src.Length;
            for (int i = 0; i < srcCount; i++)
            {
                int val = src[i];
                sum += val;

                result.Add(this.ModFunc(val * keys[i % keyLen]));
            }

            // Example: with four keys and a raw sum of 40, 40 % 17 = 6 and 6 % 4 = 2, so keys[2]
            // becomes the second-pass factor.
            sum = keys[sum % 17 % keyLen];

            for (int i = 0; i < srcCount; i++)
            {
                byte val = result[i];
                // A zero from the first pass is first replaced by its position's key, so it does
                // not stay zero after the multiplication.
                if (val == 0)
                {
                    val = keys[i % keyLen];
                }

                result[i] = this.ModFunc(val * sum);
            }

            return result;
        }

        /// <summary>
        /// Removes count bytes from src starting at start and returns them. src shrinks in place,
        /// which is how GetCryptoArray consumes its list chunk by chunk.
        /// </summary>
        private byte[] Splice(List<byte> src, int start, int count)
        {
            List<byte> result = new List<byte>();
            for (int i = 0; i < count; i++)
            {
                result.Add(src[start + i]);
            }

            for (int i = 0; i < count; i++)
            {
                src.RemoveAt(start);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Produces a digest of keyLen bytes. The input is padded with key bytes to at least keyLen
        /// and then transformed. The first keyLen bytes seed the result, and each later chunk is
        /// folded in by position. Example: a 10-character string with four keys gives 10 bytes.
        /// Bytes 0–3 seed the result, bytes 4–7 update all four positions, and bytes 8–9 update
        /// only positions 0 and 1.
        /// </summary>
        private byte[] GetCryptoArray(string srcString, byte[] keys)
        {
            int keyLen = keys.Length;
            int srcStringLen = string.IsNullOrEmpty(srcString) ? 0 : srcString.Length;
            int buffLen = Math.Max(keyLen, srcString.Length);

            List<byte> srcBytes = new List<byte>();
            for (int i = 0; i < buffLen; i++)
            {
                if (i < srcStringLen)
                {
                    // Characters above 254 are folded into one byte by ModFunc, so different
                    // characters can map to the same byte.
                    srcBytes.Add(this.ModFunc(srcString[i]));
                }
                else
                {
                    srcBytes.Add(keys[i]);
                }
            }

            List<byte> oneTimeData = TransfromNumberArray(srcBytes.ToArray(), keys);
            byte[] result = this.Splice(oneTimeData, 0, keyLen);

            while (oneTimeData.Count > 0)
            {
                int actLen = Math.Min(oneTimeData.Count, keyLen);
                byte[] tempData = this.Splice(oneTimeData, 0, actLen);

                for (int i = 0; i < tempData.Length; i++)
                {
                    result[i] = ModFunc((result[i] + tempData[i]) * keys[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Fills 64 random bytes. Digest byte i is then written at 32+i as digest[i] plus result[i]
        /// plus result[i+n], reduced, where n is the digest length. With n = 4 the masks come from
        /// indices 0–7, all below 32, so writing the digest never overwrites them.
        /// </summary>
        private byte[] PackResult(byte[] cryptoData, byte[] keys)
        {
            List<byte> result = new List<byte>();

            int randomBuffSize = 64;

            // A new Random on each call makes the padding, and so the token text, vary from call
            // to call.
            Random rand = new Random();
            for (int i = 0; i < randomBuffSize; i++)
            {
                // Next(255) already returns 0..254, so ModFunc leaves the value unchanged.
                byte val = this.ModFunc(rand.Next(255));
                result.Add(val);
            }

            int firstIndex = 32;

            int cryptoDataCount = cryptoData.Length;
            for (int i = 0; i < cryptoDataCount; i++)
            {
                int tempVal = result[i] + result[i + cryptoDataCount];
                result[i + firstIndex] = this.ModFunc(cryptoData[i] + tempVal);
            }

            // The sum runs after the digest has been placed, so the final byte covers bytes 0–62,
            // including the digest.
            int lastSum = 0;
            for (int i = 0; i < randomBuffSize - 1; i++)
            {
                lastSum += result[i];
            }

            lastSum = ModFunc(lastSum * keys[0]);
            result[randomBuffSize - 1] = (byte)lastSum;

            return result.ToArray();
        }

        /// <summary>
        /// Joins the bytes as comma-separated decimals. Example: {1, 20} gives "1,20".
        /// </summary>
        private string BytesToString(byte[] bytes)
        {
            string result = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                result += bytes[i].ToString() + ",";
            }

            result = result.Substring(0, result.Length - 1);

            return result;
        }

        /// <summary>
        /// The result is the Base64 text of the 64-byte packed buffer, which is always 88
        /// characters long.
        /// </summary>
        public string GenerateToken(string srcString)
        {
            byte[] keys = this._cryptoKeys;

            byte[] cryptoBytes = this.GetCryptoArray(srcString, keys);

            byte[] token = this.PackResult(cryptoBytes, keys);

            string tokenString = System.Convert.ToBase64String(token);

            return tokenString;
        }


        /// <summary>
        /// Reads four digest bytes at offset 32 and recomputes the digest for srcData. It then
        /// applies the same two mask bytes per position that PackResult used, and returns false on
        /// the first mismatch. Text that is not valid Base64 throws FormatException rather than
        /// returning false.
        /// </summary>
        public bool VerifyToken(string srcData, string tokenString)
        {
            int firstIndex = 32;
            byte[] token = System.Convert.FromBase64String(tokenString);
            byte[] cryptoData = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                cryptoData[i] = token[firstIndex + i];
            }

            byte[] cryptoNewBytes = this.GetCryptoArray(srcData, this._cryptoKeys);

            int cryptoCount = cryptoNewBytes.Length;
            for (int i = 0; i < cryptoCount; i++)
            {
                int tempVal = token[i] + token[i + cryptoCount];
                if (this.ModFunc(cryptoNewBytes[i] + tempVal) != cryptoData[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
