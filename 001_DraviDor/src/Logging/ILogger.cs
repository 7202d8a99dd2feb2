namespace DraviDor.Logging
{
    using System;
    /// <summary>
    /// Writes messages and exceptions to a log.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogInfo(string message);
        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogWarn(string message);
        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">Message to log.</param>
        void LogError(string message);
        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="ex">Exception to log.</param>
        void LogException(Exception ex);
    }
    /// <summary>
    /// Severity of logged messages.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Logs purely informational messages.
        /// </summary>
        Info = 1,
        /// <summary>
        /// Logs harmless but possibly noteworthy events.
        /// </summary>
        Warn = 2,
        /// <summary>
        /// Logs errors.
        /// </summary>
        Error = 3,
    }
}
