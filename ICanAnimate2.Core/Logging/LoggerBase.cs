using System;

namespace ICanAnimate2.Logging
{
	/// <summary>
	/// Subclasses supply only Log; the public methods map each call to a level.
	/// </summary>
	public abstract class LoggerBase : ILogger
	{
		// Logs a message a certain level
		protected abstract void Log(LogLevel level, string message);

		// A simple message
		public void LogInfo(string message)
		{
			Log(LogLevel.Info, message);
		}

		// Something is wrong, but not an error as such
		public void LogWarn(string message)
		{
			Log(LogLevel.Warn, message);
		}

		// Something is wrong and data may be lost
		public void LogError(string message)
		{
			Log(LogLevel.Error, message);
		}

		// Logs an .NET exception
		public void LogException(Exception ex)
		{
			// ToString keeps the exception type, message and stack trace in the logged text.
			Log(LogLevel.Error, ex.ToString());
		}
	}
}
