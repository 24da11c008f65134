/*
 * Logging contract with one method per message level plus exceptions, and their numeric levels.
 */
using System;

namespace ICanAnimate2.Logging {
  public interface ILogger {
    void LogInfo(string message);
    void LogWarn(string message);
    void LogError(string message);
    void LogException(Exception ex);
  }

  public enum LogLevel {
    Info = 1,
    Warn = 2,
    Error = 3
  }
}
