/*
 * Writes each entry to a TextWriter as a level-prefixed line, flushing after every entry.
 */
using System;
using System.IO;

namespace ICanAnimate2.Logging
{
	public class TextWriterLogger : LoggerBase
	{
		private TextWriter writer;

		public TextWriterLogger(TextWriter writer)
		{
			this.writer = writer;
		}

		protected override void Log(LogLevel level, string message)
		{
			writer.Write(String.Format("[{0}]: ", level));
			writer.Write(message);

			// Adds a newline only when the message does not already end with one.
			if (!message.EndsWith('\r'.ToString()) && !message.EndsWith('\n'.ToString()))
				writer.WriteLine();
			
			writer.Flush();
		}
	}
}
