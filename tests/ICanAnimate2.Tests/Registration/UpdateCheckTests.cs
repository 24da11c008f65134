using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AnimationApp.net.sylezo.webservices;
using UpdateService;
using Xunit;

namespace ICanAnimate2.Tests.Registration
{
    public class UpdateCheckTests
    {
        const string DownloadUrl = "http://localhost/Downloads/Setup.exe";

        static UpdateInfo Query(string installedVersion)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var service = new VersionQueryService(port, new Version("2.1.0.0"), DownloadUrl);
            service.Start();
            try
            {
                // Called as UpdateChecker calls it: asynchronously, the result in the Completed event.
                var query = new VersionQuery { Url = service.Url };
                QueryForProductUpdateCompletedEventArgs result = null;
                var done = new ManualResetEvent(false);
                query.QueryForProductUpdateCompleted += (s, e) => { result = e; done.Set(); };
                query.QueryForProductUpdateAsync("ICanAnimate2", installedVersion);
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
                Assert.Null(result.Error);
                return result.Result;
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void OlderVersionGetsUpdateWithUrl()
        {
            var info = Query("2.0.9.9");
            Assert.True(info.UpdateAvailable);
            Assert.Equal(DownloadUrl, info.DownloadUrl);
            Assert.Equal("2.1.0.0", info.Version);
        }

        [Fact]
        public void LatestVersionGetsNoUpdate()
        {
            Assert.False(Query("2.1.0.0").UpdateAvailable);
        }
    }
}
