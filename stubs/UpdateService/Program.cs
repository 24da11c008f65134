// Stand-in for the update web service (VersionQuery.asmx) that the program's SOAP proxy calls.
// Usage: UpdateService.exe [PORT [LATEST_VERSION [DOWNLOAD_URL]]]; missing arguments come from
// App.config. Serves http://localhost:PORT/Updates/VersionQuery.asmx until the process is ended.
using System;
using System.Configuration;
using System.Threading;

namespace UpdateService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            int port = int.Parse(args.Length > 0 ? args[0] : settings["Port"]);
            string latestVersion = args.Length > 1 ? args[1] : settings["LatestVersion"];
            string downloadUrl = args.Length > 2 ? args[2] : settings["DownloadUrl"];

            var service = new VersionQueryService(port, new Version(latestVersion), downloadUrl);
            service.Start();
            Console.WriteLine("Serving {0} (latest version {1})", service.Url, latestVersion);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            service.Stop();
            return 0;
        }
    }
}
