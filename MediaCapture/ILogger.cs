using System;

namespace MediaCapture
{
    /// <summary>
    /// Receives the library's log messages; the program hands in an adapter over its own logger.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);
        void LogError(string message);
        void LogException(Exception exception);
    }
}
