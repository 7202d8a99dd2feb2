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
        /// "C:\App\file.txt" gives "C:\App\". A path without a separator (or null) gives "".
        /// </summary>
        public static string ExtractPath(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return string.Empty;
            }
            int index = fullPath.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            return index < 0 ? string.Empty : fullPath.Substring(0, index + 1);
        }

        /// <summary>
        /// Whether path can be written: for an existing file, whether it opens for writing; for an
        /// existing directory, whether a file can be created in it; for a path that does not exist
        /// yet, whether its parent directory is writable.
        /// </summary>
        public static bool Writable(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                if (File.Exists(path))
                {
                    if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
                    {
                        return false;
                    }
                    using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    {
                    }
                    return true;
                }
                if (Directory.Exists(path))
                {
                    string probe = Path.Combine(path, Path.GetRandomFileName());
                    using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                    {
                    }
                    return true;
                }
                string parent = Path.GetDirectoryName(Path.GetFullPath(path));
                return !string.IsNullOrEmpty(parent) && Directory.Exists(parent) && Writable(parent);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
