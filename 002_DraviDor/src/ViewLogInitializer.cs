/*
 * Opens a fresh text log for each run: it creates the log directory if needed, names the file from
 * the prefix and the current time, picks a name no existing file uses, and writes a start line
 * before handing the logger back.
 */
using System;
using System.IO;
using DraviDor.Logging;
using DraviDor.Model;

namespace DraviDor
{
    /// <summary>
    /// Initializes a log file and use it to start an appropriate logging instance
    /// </summary>
    public static class ViewLogInitializer
    {
        public static ILogger Init(out string logFile, AppSkuSettings skuSettings)
        {
            var logDir = skuSettings.LogDirectory;
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            // The out parameter is assigned before the writer opens, so if opening fails the
            // caller still holds the chosen path.
            logFile = MakeUniqueFileName(logDir, GetDefaultLogName(skuSettings.LogPrefix, DateTime.Now));
            var logger = new TextWriterLogger(new StreamWriter(logFile));
            logger.LogInfo("=== Logging started at " + DateTime.Now + " ===");
            return logger;
        }

        private static string GetDefaultLogName(string prefix, DateTime currentTime)
        {
            return prefix + "-log_" + currentTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
        }

        private static string MakeUniqueFileName(string directory, string desiredName)
        {
            string ext = Path.GetExtension(desiredName);
            desiredName = Path.GetFileNameWithoutExtension(desiredName);
            if (!File.Exists(Path.Combine(directory, desiredName + ext)))
            {
                return Path.Combine(directory, desiredName + ext);
            }

            // The first clash gets "(2)", then "(3)" and so on, as in "App-log_<time>(2).txt"; the
            // loop ends at the first free name.
            int suffix = 2;
            while (true)
            {
                string name = Path.Combine(directory, desiredName + "(" + suffix + ")" + ext);
                if (!File.Exists(name))
                {
                    return name;
                }

                suffix++;
            }
        }
    }
}
