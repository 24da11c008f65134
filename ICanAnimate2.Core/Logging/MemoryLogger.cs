/*
 * Keeps every log entry in memory, in order, and renders them all as an XML string on demand.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ICanAnimate2.Logging
{
	public class MemoryLogger : LoggerBase
	{
		private List<Tuple<LogLevel, string>> entries = new List<Tuple<LogLevel, string>>();

		protected override void Log(LogLevel level, string message)
		{
			entries.Add(new Tuple<LogLevel, string>(level, message));
		}

		public string AsXml()
		{
			var sb = new StringBuilder();
			sb.AppendLine("<log>");
			foreach(var tup in entries)
			{
				// The level appears by its enum name in the level attribute.
				sb.AppendLine(String.Format("<item level=\"{0}\">", tup.Item1));
				// Messages are escaped, so text holding "<" or "&" keeps the XML well-formed.
				sb.AppendLine(System.Security.SecurityElement.Escape(tup.Item2));
				sb.AppendLine("</item>");
			}
			sb.AppendLine("</log>");
			return sb.ToString();
		}
	}
}
