/*
 * Builds a signed token from a user name, the day's date, an IP address and the library version
 * read from ralrarix.min.js. The version digits are reversed before hashing. Unless isWebIp is
 * set, only private IPv4 addresses are accepted. The result is "user+date_" followed by the
 * HashHelper token, or "" when the version or the IP is rejected.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows;

namespace Ralrarix.Kernel.Safe
{
    class SignHelper
    {
        private static char[] _sep = new char[] { '.' };

        public static string GenerateToken(string userName, string ipAddr, string jsLibPath, bool isWebIp, out string version)
        {
            HashHelper helper = new HashHelper();

            // version is always set. When the file holds no version, both it and the returned
            // token are "".
            string versionString = FindVersion(jsLibPath);
            version = versionString;

            if (string.IsNullOrEmpty(versionString))
            {
                return "";
            }

            if (!isWebIp)
            {
                ipAddr = VerifyPrivateIp(ipAddr);
                if (string.IsNullOrEmpty(ipAddr))
                {
                    return "";
                }
            }

            string innerVersionString = ToInnerVersion(versionString);

            // The date comes from the local clock, so the token is tied to the day it was made.
            string timeString = SignTimeHelper.GetDateString(DateTime.Now);
            userName = userName + timeString;

            string srcString = userName + "_" + innerVersionString + "_" + ipAddr;
            string resultToken = helper.GenerateToken(srcString);

            return userName + "_" + resultToken;
        }

        /// <summary>
        /// jsPath is joined to the file name as is, so it must end with a path separator. Returns
        /// the text after "Ralrarix.Version=" up to the next comma, with quotes removed. Example:
        /// Ralrarix.Version="v1.2.3", gives v1.2.3.
        /// </summary>
        private static string FindVersion(string jsPath)
        {
            string jsCode = new StreamReader(jsPath + "ralrarix.min.js").ReadToEnd();
            string flag = "Ralrarix.Version=";

            int found = jsCode.IndexOf(flag);
            if (found > 0)
            {
                int startPos = found + flag.Length;
                int endPos = jsCode.IndexOf(",", startPos);
                if (endPos > 0)
                {
                    return jsCode.Substring(startPos, endPos - startPos).Replace("'", "").Replace("\"", "");
                }
            }

            return "";
        }

        /// <summary>
        /// Removes every 'v' and '.' and reverses the rest. Example: "v1.2.3" becomes "321".
        /// </summary>
        private static string ToInnerVersion(string version)
        {
            version = version.Replace("v", "");
            version = version.Replace(".", "");

            string result = "";
            for (int i = 0; i < version.Length; i++)
            {
                result += version[version.Length - i - 1].ToString();
            }

            return result;
        }

        private static string VerifyPrivateIp(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                return "";
            }

            string[] parts = ip.Split(_sep, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4)
            {
                return "";
            }

            int[] iparts = ToIpNumberParts(parts);

            // 10.0.0.0/8
            // 172.16.0.0/12
            // 192.168.0.0/16
            if (iparts[0] == 10 || (iparts[0] == 172 && iparts[1] >= 16 && iparts[1] <= 31) || (iparts[0] == 192 && iparts[1] == 168))
            {
                return ToIpString(iparts);
            }

            return "";
        }

        private static int[] ToIpNumberParts(string[] parts)
        {
            List<int> result = new List<int>();

            int count = parts.Length;
            for (int i = 0; i < count; i++)
            {
                string one = parts[i].Trim();
                result.Add(int.Parse(one));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Joins exactly four numbers with dots, and returns "" for any other count.
        /// </summary>
        private static string ToIpString(int[] numberParts)
        {
            if (numberParts.Length != 4)
            {
                return "";
            }

            string result = "";
            for (int i = 0; i < numberParts.Length; i++)
            {
                result += numberParts[i].ToString() + ".";
            }

            result = result.Substring(0, result.Length - 1);

            return result;
        }
    }
}
