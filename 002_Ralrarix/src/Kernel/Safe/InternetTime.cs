using System;
using System.Net;
using System.Windows;

namespace Ralrarix.Kernel.Safe
{
    class InternetTime
    {
        public static DateTime Now()
        {
            WebRequest wrt = null;
            WebResponse wrsp = null;
            WebHeaderCollection myHeaderCollection = null;
            String str = string.Empty;

            try
            {
                wrt = WebRequest.Create("https://www.baidu.com");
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

                return default(DateTime);
            }
            catch (Exception)
            {
                return default(DateTime);
            }
            finally
            {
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
