// Stand-in for the vendor common library's process utilities.
using System.Diagnostics;

namespace LorsaRix.Common
{
    public static class ProcessUtil
    {
        /// <summary>
        /// Opens file through the shell (a program or a document with its associated program),
        /// with the given arguments and window style, and optionally waits until it ends. Failures
        /// to start throw (Win32Exception, FileNotFoundException...).
        /// </summary>
        public static void Shell(string file, string arguments, ProcessWindowStyle style, bool waitForExit)
        {
            var startInfo = new ProcessStartInfo(file, arguments ?? string.Empty)
            {
                UseShellExecute = true,
                WindowStyle = style
            };
            using (var process = Process.Start(startInfo))
            {
                if (waitForExit && process != null)
                {
                    process.WaitForExit();
                }
            }
        }
    }
}
