/*
 * Keeps each log call as a level and message pair in memory, in call order, and renders them on
 * demand as a log element with one item per entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DraviDor.Logging
{
	public class MemoryLogger : LoggerBase
	{
		List<Tuple<LogLevel, String>> entries = new List<Tuple<LogLevel, string>>();
		
		protected override void Log(LogLevel level, string message)
		{
			this.entries.Add(new Tuple<LogLevel, string>(level, message));
		}

		public String AsXml()
		{
			var res = new StringBuilder();
			res.AppendLine("<log>");

			foreach (var item in this.entries)
			{
				// The level is written by its enum name, and the message goes unchanged on its own
				// line.
				res.AppendLine("<item level=\"" + item.Item1 + "\">");
				res.AppendLine(item.Item2);
				res.AppendLine("</item>");
			}
			
			res.AppendLine("</log>");
			return res.ToString();
		}
	}
}
