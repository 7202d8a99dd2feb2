/*
 * Writes each entry to the given TextWriter as "[Level]: message", adds a line break only when the
 * message lacks one, and flushes after every entry.
 */
using System;
using System.IO;

namespace DraviDor.Logging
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
			this.writer.Write(String.Format("[{0}]: ", level));
			this.writer.Write(message);
			if (!message.EndsWith("\r") && !message.EndsWith("\n"))
			{
				this.writer.WriteLine();
			}
			this.writer.Flush();
		}
	}
}
