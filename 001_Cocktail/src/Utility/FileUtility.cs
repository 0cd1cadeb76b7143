using System.Diagnostics;
using System.IO;
using System.Text;

namespace Cocktail.Utility
{
    public class FileUtility
    {
        /// <summary>
        /// For a file path, Explorer opens the parent folder with the file selected. For a folder
        /// path, it opens the folder. For a path that is neither, nothing happens.
        /// </summary>
        public static void OpenInFolder(string folderPath)
        {
            if (File.Exists(folderPath))
            {
                Process.Start("explorer.exe", "/select,\"" + folderPath + "\"");
            }
            else if (Directory.Exists(folderPath))
            {
                Process.Start("explorer.exe", "\"" + folderPath + "\"");
            }
        }

        /// <summary>
        /// Removes characters that are invalid in filenames and
        /// optionally replaces them with `replacement`.
        /// </summary>
        /// <param name="input">Original file name/path</param>
        /// <param name="replacement">Character to replace invalid ones. Default = "".</param>
        public static string CleanFileName(string input, string replacement = "")
        {
            // Null or blank input returns an empty string, not "Unnamed".
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            var invalidChars = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(input.Length);

            foreach (char c in input)
            {
                // The replacement may be several characters or none. For example, "a<b>.txt." with
                // "_" becomes "a_b_.txt".
                if (invalidChars.Contains(c))
                    sb.Append(replacement);
                else
                    sb.Append(c);
            }

            // Trim dots and spaces at the end
            var result = sb.ToString().TrimEnd('.', ' ');

            // Fallback if empty after cleaning
            if (string.IsNullOrWhiteSpace(result))
                result = "Unnamed";

            return result;
        }
    }

}
