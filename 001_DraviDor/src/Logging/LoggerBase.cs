/*
 * Funnels every public logging call into one abstract Log method with a level; an exception is
 * logged at Error level as its full ToString text.
 */
using System;

namespace DraviDor.Logging
{
	/// <summary>
	/// A lightweight, friendly logging base class.
	/// </summary>
	public abstract class LoggerBase : ILogger
	{
		protected abstract void Log(LogLevel level, string message);

		public void LogInfo(string message)
		{
			this.Log(LogLevel.Info, message);
		}

		public void LogWarn(string message)
		{
			this.Log(LogLevel.Warn, message);
		}
		
		public void LogError(string message)
		{
			this.Log(LogLevel.Error, message);
		}
		
		public void LogException(Exception ex)
		{
			this.Log(LogLevel.Error, ex.ToString());
		}
	}
}
