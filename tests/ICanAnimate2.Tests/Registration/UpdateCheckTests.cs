using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AnimationApp.net.sylezo.webservices;
using UpdateService;
using Xunit;

namespace ICanAnimate2.Tests.Registration
{
    public class UpdateCheckTests
    {
        const string DownloadUrl = "http://localhost/Downloads/Setup.exe";

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static UpdateInfo Query(string url, string installedVersion)
        {
            // Called as UpdateChecker calls it: asynchronously, the result in the Completed event.
            var query = new VersionQuery { Url = url };
            QueryForProductUpdateCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            query.QueryForProductUpdateCompleted += (s, e) => { result = e; done.Set(); };
            query.QueryForProductUpdateAsync("ICanAnimate2", installedVersion);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Null(result.Error);
            return result.Result;
        }

        static UpdateInfo Query(string installedVersion)
        {
            var service = new VersionQueryService(FreePort(), new Version("2.1.0.0"), DownloadUrl);
            service.Start();
            try
            {
                return Query(service.Url, installedVersion);
            }
            finally
            {
                service.Stop();
            }
        }

        /// <summary>
        /// Starts UpdateService.exe with mono as the README says, and asks it as the program would.
        /// </summary>
        static bool UpdateAvailableFromStandIn(string latestVersion)
        {
            string port = FreePort().ToString();
            string exe = typeof(VersionQueryService).Assembly.Location;
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " " + latestVersion)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                try
                {
                    Assert.StartsWith("Serving", process.StandardOutput.ReadLine());
                    string programVersion = Assembly.Load("ICanAnimate2").GetName().Version.ToString();
                    return Query("http://localhost:" + port + "/Updates/VersionQuery.asmx", programVersion).UpdateAvailable;
                }
                finally
                {
                    process.Kill();
                }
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

        [Fact]
        public void TheProgramsVersionGetsNoUpdateByDefaultAndOneFromAHigherVersion()
        {
            Assert.False(UpdateAvailableFromStandIn(""));
            Assert.True(UpdateAvailableFromStandIn("1.1.0.0"));
        }
    }
}
