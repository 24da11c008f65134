// Stands in for sending the log to an error-report service, which can't be had here: SendLog
// saves the in-memory log as a file on the user's desktop, for the user to send.
using System;
using System.IO;
using ICanAnimate2.Logging;

namespace ICanAnimate2.Errors
{
    public static class ErrorReporting
    {
        /// <summary>
        /// Saves the log of ViewLogger.Logger, when it is a MemoryLogger; any other logger keeps
        /// no log to send.
        /// </summary>
        public static void SendLog()
        {
            var log = ViewLogger.Logger as MemoryLogger;
            if (log == null) return;

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                "ICanAnimate2 log " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".xml");
            File.WriteAllText(file, log.AsXml());
        }
    }
}
