using System;
using System.Net;
using System.Threading;
using Ralrarix.Kernel.Safe;
using Xunit;

namespace Ralrarix.Tests.Geo
{
    /// <summary>
    /// 002 job 11: the licence token check refuses tokens that are not valid. The internet time
    /// comes from a server on this machine named by RALRARIX_INTERNET_TIME_URL; no check
    /// here asks the default server.
    /// </summary>
    public class TokenCheckTests : IDisposable
    {
        private const string App = "RalrarixGeoTestApp";
        private readonly HttpListener _listener;

        /// <summary>
        /// Every check in this class asks a time server on this machine, which says 2030-03-04.
        /// </summary>
        public TokenCheckTests()
        {
            string url;
            _listener = ServeDate(new DateTime(2030, 3, 4, 12, 0, 0, DateTimeKind.Utc), out url);
            Environment.SetEnvironmentVariable("RALRARIX_INTERNET_TIME_URL", url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RALRARIX_INTERNET_TIME_URL", null);
            _listener.Close();
        }

        /// <summary>
        /// Serves every request on 127.0.0.1 with the given Date header until closed.
        /// </summary>
        private static HttpListener ServeDate(DateTime date, out string url)
        {
            var rnd = new Random();
            while (true)
            {
                url = "http://127.0.0.1:" + rnd.Next(20000, 60000) + "/";
                var listener = new HttpListener();
                listener.Prefixes.Add(url);
                try { listener.Start(); }
                catch (HttpListenerException) { continue; }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext ctx = listener.GetContext();
                            ctx.Response.Headers["Date"] = date.ToString("R");
                            ctx.Response.Close();
                        }
                    }
                    catch { }
                });
                return listener;
            }
        }

        [Fact]
        public void InvalidTokenIsRefused()
        {
            // a token given now must expire on 2031-03-04, so one dated otherwise is refused
            // before anything else
            Assert.False(SV.Vtk(App, "someone." + App + ".20991231_AAAA"));

            // a token that is not even shaped as one
            Assert.False(SV.Vtk(App, "not-a-token"));
        }

        [Fact]
        public void InternetTimeComesFromTheConfiguredLocalServer()
        {
            Assert.Equal(new DateTime(2030, 3, 4), InternetTime.Now().ToUniversalTime().Date);
        }

        [Fact]
        public void SignatureThatDoesNotMatchIsRefused()
        {
            string prefix = "someone." + App + ".20310304_";
            Assert.False(MacAddrHelper.VerifyMacAddr(prefix, Convert.ToBase64String(new byte[128])));
            Assert.False(MacAddrHelper.VerifyMacAddr(prefix, "%%not base64%%"));

            // no sign count registered: the token counts as expired
            Assert.True(SignCountHelper.IsCountOrTimeExpired(App, "20991231"));
        }
    }
}
