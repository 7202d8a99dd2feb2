// Stand-in for the vendor common library's file utilities.
using System;
using System.IO;

namespace LorsaRix.Common
{
    public static class FileUtil
    {
        /// <summary>
        /// The application's base directory (where the program's files are installed).
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The directory part of a full path up to and including the last separator, so
        /// "C:\App\file.txt" gives "C:\App\".
        /// </summary>
        public static string ExtractPath(string fullPath)
        {
            return fullPath.Substring(0, fullPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }

        /// <summary>
        /// Whether an existing file opens for writing.
        /// </summary>
        public static bool Writable(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Write))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
