/*
 * Replaces the $(MyDocuments) and $(UserName) placeholders with the user's documents folder and
 * user name, then resolves the result to an absolute path.
 */
using System;
using System.IO;

namespace DraviDor.Model
{
    public static class DocumentPathParser
    {
        public static string GetAbsolutePath(string path)
        {
            path = path.Replace("$(MyDocuments)", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            path = path.Replace("$(UserName)", Environment.UserName);
            path = Path.GetFullPath(path);
            return path;
        }
    }
}
