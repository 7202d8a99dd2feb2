/*
 * Builds absolute paths by joining a relative sub-path onto either a system special folder or the
 * directory that holds the entry assembly.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace DraviDor.Model
{
    public static class PathHelper
    {
        public static string SpecialFolderRelative(Environment.SpecialFolder specialFolder, string subPath)
        {
            return Path.Combine(Environment.GetFolderPath(specialFolder), subPath);
        }

        public static string ExeRelative(string subPath)
        {
            return Path.Combine(EntryAssemblyDirectory(), subPath);
        }

        public static string EntryAssemblyDirectory()
        {
            // CodeBase is a URI string, so it goes through Uri.LocalPath to become a plain file
            // path before its directory is taken.
            return Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath);
        }
    }
}
