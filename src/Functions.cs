/*
 * Static helpers for the program's base folder and for checking that a file exists.
 */
using System;
using System.IO;

namespace GARRERIA.Base.Utilities
{
    public class Functions
    {
        // The program's folder, ending in a directory separator.
        public static string GetPathName()
        {
            // Trimming first leaves exactly one trailing separator, whether or not BaseDirectory
            // already ended in one.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
