using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velmetix.Core
{
    /// <summary>
    /// Where the file and folder pickers open: the named root folders that the host registers (e.g. "ProjectRoot"),
    /// and the folder last used for each key. A path under a root is saved as "{root}\rest", so it moves with the root.
    /// </summary>
    public static class PickerDirectories
    {
        public static readonly Dictionary<string, string> Roots = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, string> lastUsed = new Dictionary<string, string>();

        public static string InitialDirectory(string selected, string defaultDir, string lastUsedKey)
        {
            if (!string.IsNullOrEmpty(selected) && Directory.Exists(selected))
                return selected;
            if (lastUsed.TryGetValue(lastUsedKey ?? defaultDir ?? string.Empty, out string last) && Directory.Exists(last))
                return last;
            if (defaultDir != null && Roots.TryGetValue(defaultDir, out string root))
                return root;
            return null;
        }

        public static void RememberLastUsed(string path, string defaultDir, string lastUsedKey)
        {
            lastUsed[lastUsedKey ?? defaultDir ?? string.Empty] = File.Exists(path) ? Path.GetDirectoryName(path) : path;
        }

        /// <summary>The path with its root folder replaced by the root's token; null if it is under no root.</summary>
        public static string Tokenize(string rootedPath)
        {
            var root = Roots.Where(r => !string.IsNullOrEmpty(r.Value) && rootedPath.StartsWith(r.Value, StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(r => r.Value.Length).FirstOrDefault();
            return root.Key == null ? null : "{" + root.Key + "}" + rootedPath.Substring(root.Value.Length);
        }

        /// <summary>The path with its token replaced by the root folder; null if it starts with no known token.</summary>
        public static string Expand(string tokenized)
        {
            int end = tokenized.IndexOf('}');
            if (!tokenized.StartsWith("{") || end < 0 || !Roots.TryGetValue(tokenized.Substring(1, end - 1), out string root))
                return null;
            return root + tokenized.Substring(end + 1);
        }
    }
}
