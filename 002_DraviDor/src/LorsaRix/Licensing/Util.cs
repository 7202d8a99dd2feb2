/*
 * Small path and conversion helpers for the licensing code; only PathSlash has logic of its own,
 * giving directory paths a trailing separator.
 */
using System.IO;
namespace LorsaRix.Licensing
{
    /// <summary>
    /// Licensing-side helpers. Most members forward to LorsaRix.Common.
    /// </summary>
    static class Util
    {
        public static char DirectorySeparatorChar
        {
            get
            {
                return Path.DirectorySeparatorChar;
            }
        }
        public static string GetCurrentDirectory()
        {
            // Append directory separator so system knows this is a directory, not an executable file.
            return PathSlash(System.AppDomain.CurrentDomain.BaseDirectory);
        }
        /// <summary>
        /// Adds the platform separator only when it is missing, so on Windows "C:\App" becomes
        /// "C:\App\" while "C:\App\" is returned unchanged. An empty string stays empty rather than
        /// becoming a bare separator.
        /// </summary>
        public static string PathSlash(string path)
        {
            string slash = System.Convert.ToString(DirectorySeparatorChar);
            if (path.Length == 0)
            {
                // ignore
            }
            else if (path.EndsWith(slash))
            {
                // ignore
            }
            else
                path = path + slash;

            return path;
        }
        public static bool Writable(string path)
        {
            return LorsaRix.Common.FileUtil.Writable(path);
        }
        public static System.DateTime cDate(object value)
        {
            return LorsaRix.Common.ConvertUtil.cDate(value);
        }
        public static int cInt(object value)
        {
            return LorsaRix.Common.ConvertUtil.cInt(value);
        }
        public static string ExtractPath(string fullPath)
        {
            return LorsaRix.Common.FileUtil.ExtractPath(fullPath);
        }
    }
}
