using System;
using System.IO;

namespace Cocktail.Utility
{
    /// <summary>
    /// Saves a file so that an interrupted write never destroys the previous version:
    /// the data goes to a temporary file next to the target, which then replaces it.
    /// </summary>
    public static class ResilientFile
    {
        public static void Write(string path, Action<Stream> write)
        {
            string tempPath = path + ".tmp";
            string backupPath = path + ".bak";

            using (FileStream stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                write(stream);
            }

            if (File.Exists(path))
            {
                File.Replace(tempPath, path, backupPath);
                File.Delete(backupPath);
            }
            else
            {
                File.Move(tempPath, path);
            }
        }

        /// <summary>
        /// Opens a file written by Write; if a replace was cut short, the kept previous version is read.
        /// </summary>
        public static Stream OpenRead(string path)
        {
            if (!File.Exists(path) && File.Exists(path + ".bak"))
                path = path + ".bak";

            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
