/*
 * Reads the current time from the Date header of an HTTP response instead of the local clock. Any
 * failure, or a response without a Date header, yields default(DateTime), so callers receive year
 * 1 instead of an exception. SV and SignCountHelper use it for their expiry checks.
 */
using System;
using System.Net;
using System.Windows;

namespace Ralrarix.Kernel.Safe
{
    class InternetTime
    {
        /// <summary>
        /// 取时间的服务器：应用配置InternetTimeUrl，其次环境变量RALRARIX_INTERNET_TIME_URL，缺省为https://www.baidu.com
        /// </summary>
        private static string TimeServerUrl()
        {
            string url = System.Configuration.ConfigurationManager.AppSettings["InternetTimeUrl"];
            // An empty string counts as unset at each step, just like null.
            if (string.IsNullOrEmpty(url))
                url = Environment.GetEnvironmentVariable("RALRARIX_INTERNET_TIME_URL");
            if (string.IsNullOrEmpty(url))
                url = "https://www.baidu.com";
            return url;
        }

        public static DateTime Now()
        {
            WebRequest wrt = null;
            WebResponse wrsp = null;
            WebHeaderCollection myHeaderCollection = null;
            String str = string.Empty;

            try
            {
                wrt = WebRequest.Create(TimeServerUrl());
                // The timeout is one second. A slow or unreachable server ends in the catch block
                // and returns default(DateTime).
                wrt.Timeout = 1000;
                wrt.Credentials = CredentialCache.DefaultCredentials;
                wrsp = wrt.GetResponse();
                myHeaderCollection = wrsp.Headers;

                foreach (string key in myHeaderCollection.AllKeys)
                {
                    if (key == "Date")
                    {
                        return DateTime.Parse(myHeaderCollection[key]);
                    }
                }

                // Reached when the response carries no Date header.
                return default(DateTime);
            }
            catch (Exception)
            {
                return default(DateTime);
            }
            finally
            {
                // finally also runs after the return inside the loop, so the request and response
                // are released on every path.
                if (wrt != null)
                {
                    wrt.Abort();
                }

                if (wrsp != null)
                {
                    wrsp.Close();
                }

                if (myHeaderCollection != null)
                {
                    myHeaderCollection.Clear();
                }
            }
        }
    }
}
