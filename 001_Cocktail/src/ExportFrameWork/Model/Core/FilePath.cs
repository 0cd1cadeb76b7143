/*
 * Stores file and folder locations for project settings in a portable form and resolves them back
 * to absolute paths. It also holds the property attributes and text converters that the property
 * editor uses to validate and display such values. FilePath keeps one string. Its RelativePath
 * setter turns a rooted path into a picker token or into a path relative to
 * Globals.Instance.RootPath, and FullPath reverses that on every read. The existence checks and
 * EnsureFolderExists all work from FullPath, and the implicit conversions let plain strings be
 * assigned where a FilePath is expected. FontSizeConverter multiplies point sizes by the project's
 * pixels-per-point on the way in and divides by it on the way out.
 */
using Cocktail.Model.Export;
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Cocktail.Model
{
    /// <summary>
    /// Marks a property whose value must be a bare file name; the constructor selects the file-name
    /// editor template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FileNamePropertyAttribute : PropertyAttribute
    {
        public FileNamePropertyAttribute(string displayName)
            : base(displayName)
        {
            Editor = "FileNameTemplate";
        }

        /// <summary>
        /// Fails when the string contains any directory, alternate directory, volume or path-list
        /// separator, so a value like "out/card" or "C:card" is rejected. Values that are not
        /// strings, null included, pass and leave the error list empty.
        /// </summary>
        public override bool Validate(object? value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();

            if (value is string str &&
                (new string[] { Path.DirectorySeparatorChar.ToString(),
                        Path.AltDirectorySeparatorChar.ToString(),
                        Path.VolumeSeparatorChar.ToString(),
                        Path.PathSeparator.ToString(),
                        Path.DirectorySeparatorChar.ToString(),
                        Path.AltDirectorySeparatorChar.ToString(),
                        Path.VolumeSeparatorChar.ToString(),
                        Path.PathSeparator.ToString(),
                        Path.DirectorySeparatorChar.ToString() }).Any(str.Contains))
            {
                validationErrors.Add("Filename must not contain path components");
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Persistable path value. Only relativePath is stored, and FullPath carries XmlIgnore and is
    /// recomputed on each read, so a change to RootPath or to a picker root moves the resolved path
    /// without touching the saved value.
    /// </summary>
    public class FilePath : ModelBase
    {
        /// <summary>
        /// Null means no path at all, and the existence checks and ToString treat it as absent; an
        /// empty string is kept as empty, which is a different state.
        /// </summary>
        private string? relativePath;

        public FilePath()
        {
        }

        [Property("")]
        public string? RelativePath
        {
            get => relativePath; set
            {
                var path = value;

                // A rooted path may belong to a PickerDirectories root (session,
                // rootfolder, etc.) — tokenise it first so the saved value stays
                // stable across machines. Fall back to RootPath-relative for
                // paths under the project root.
                if (Path.IsPathRooted(path))
                {
                    var tokenized = PickerDirectories.Tokenize(path);
                    if (tokenized != null)
                    {
                        relativePath = tokenized;
                        OnPropertyChanged(nameof(FullPath));
                        return;
                    }

                    // Not a token, so the path is made relative to RootPath where possible. Both
                    // strings must parse as absolute URIs with the same host (local drive paths
                    // have an empty host), otherwise the rooted path is kept as given. Example:
                    // RootPath "C:\Proj\" and "C:\Proj\Cards\a.png" give the relative URI
                    // "Cards/a.png".
                    if (Uri.TryCreate(path, UriKind.Absolute, out var uri) &&
                        Uri.TryCreate(Globals.Instance.RootPath, UriKind.Absolute, out var rootUri) &&
                        string.Equals(uri.Host, rootUri.Host, StringComparison.OrdinalIgnoreCase))
                    {
                        var relativeUri = rootUri.MakeRelativeUri(uri);
                        // MakeRelativeUri returns an absolute URI when no relative form exists;
                        // only a relative result replaces path, and it is unescaped so sequences
                        // such as %20 turn back into spaces.
                        if (!relativeUri.IsAbsoluteUri)
                        {
                            path = Uri.UnescapeDataString(relativeUri.ToString());
                        }
                    }
                }

                // If path is null or empty, keep it that way; otherwise normalize
                if (!string.IsNullOrEmpty(path))
                {
                    // Separators are stored as backslashes whatever form came in, so "Cards/a.png"
                    // is saved as "Cards\a.png".
                    relativePath = path.Replace('/', '\\');
                }
                else
                {
                    relativePath = path;
                }

                // FullPath depends on relativePath and has no setter, so its listeners are
                // notified after every assignment, null included.
                OnPropertyChanged(nameof(FullPath));
            }
        }

        [Property("")]
        [XmlIgnore]
        public string? FullPath
        {
            get
            {
                if (relativePath != null)
                {
                    string result = relativePath;

                    // Token-served values (session, outputfolder, rootfolder, etc.)
                    // win first — they point at a specific active root rather than
                    // the project root, so relative-concat would misresolve.
                    var expanded = PickerDirectories.Expand(result);
                    if (expanded != null)
                    {
                        result = expanded;
                    }
                    else if (!Path.IsPathRooted(result))
                    {
                        // Plain concatenation with no separator inserted, so the join is only well
                        // formed when RootPath ends with one; "Cards\a.png" under "C:\Proj\"
                        // becomes "C:\Proj\Cards\a.png".
                        result = Globals.Instance.RootPath + result;
                    }

                    if (Uri.TryCreate(result, UriKind.Absolute, out var uri) && uri.IsFile)
                    {
                        result = uri.LocalPath;
                    }

                    // Existing directories get a trailing separator so callers can append a file
                    // name directly; a path that does not exist yet never gets one, because
                    // IsFolder is false for it.
                    if (IsFolder(result) && !result.EndsWith('/') && !result.EndsWith('\\'))
                    {
                        result += Path.DirectorySeparatorChar;
                    }

                    return result.Replace('/', '\\');
                }
                return null;
            }
        }

        public bool FileExists
        {
            get
            {
                // With no path set there is nothing to find, so false is returned without touching
                // the file system; FolderExists below does the same.
                if (relativePath == null)
                {
                    return false;
                }
                return File.Exists(FullPath);
            }
        }

        public bool FolderExists
        {
            get
            {
                if (relativePath == null)
                {
                    return false;
                }
                return Directory.Exists(FullPath);
            }
        }

        /// <summary>
        /// Makes sure the folder for this path exists, creating it if needed, and reports whether
        /// it exists afterwards. With directoryOnly false the path is treated as a file and its
        /// parent is checked, so "C:\Out\a.pdf" checks "C:\Out"; with true the full path itself is
        /// the folder.
        /// </summary>
        public bool EnsureFolderExists(bool directoryOnly = false)
        {
            if (relativePath == null)
            {
                return false;
            }

            var directoryToCheck = FullPath;

            // If we're passing a filename, use its directory
            if (!directoryOnly)
            {
                directoryToCheck = Path.GetDirectoryName(FullPath);
            }

            // Check/create/fail
            if (Directory.Exists(directoryToCheck))
            {
                return true;
            }

            // Any failure while creating is reported as false rather than thrown, including a null
            // parent for a root path or denied access.
            try
            {
                Directory.CreateDirectory(directoryToCheck);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public FilePath Clone()
        {
            // Goes through the RelativePath setter, so the copy is normalised and notified like
            // any newly assigned value.
            var path = new FilePath()
            {
                RelativePath = this.relativePath
            };

            return path;
        }

        public override string ToString()
        {
            // Null prints as an empty string; otherwise the resolved absolute path is returned,
            // and the implicit string conversion yields the same text.
            if (relativePath != null)
            {
                return FullPath;
            }
            return string.Empty;
        }

        /// <summary>
        /// True only for an existing directory; a missing path and an existing file both give
        /// false.
        /// </summary>
        static private bool IsFolder(string p)
        {
            if (File.Exists(p))
            {
                return false;
            }
            if (Directory.Exists(p))
            {
                return true;
            }
            return false;
        }

        // Conversion functions
        static public implicit operator string(FilePath rhs)
        {
            return rhs.ToString();
        }

        /// <summary>
        /// Accepts any string, null or empty included, and routes it through the RelativePath
        /// setter, where it is tokenised or made relative.
        /// </summary>
        static public implicit operator FilePath(string? rhs)
        {
            return new FilePath()
            {
                RelativePath = rhs
            };
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FilePathPatternPropertyAttribute : PropertyAttribute
    {
        private TokenScope scope;

        public FilePathPatternPropertyAttribute(string displayName)
            : base(displayName)
        {
            Editor = "FilePatternTemplate";
        }

        /// <summary>
        /// Which placeholders this pattern accepts.
        /// </summary>
        public TokenScope Scope
        {
            get => scope;
            set => scope = value;
        }

        /// <summary>
        /// The placeholder list shown to the user comes from FileNameFormatter for the Scope set on
        /// the attribute.
        /// </summary>
        public override string GetDescription()
        {
            return FileNameFormatter.DescribeTokens(Scope);
        }

        /// <summary>
        /// Unlike FileNamePropertyAttribute, separators are allowed. The pattern is split on both
        /// slash forms and each segment must be free of invalid file-name characters, so
        /// "Decks/$Name" passes while a segment containing '|' fails. Null and empty patterns pass.
        /// </summary>
        public override bool Validate(object? value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();

            if (value is string str && !string.IsNullOrEmpty(str))
            {
                // Each path segment must be a valid file name
                var invalidChars = Path.GetInvalidFileNameChars();
                foreach (var segment in str.Split('\\', '/'))
                {
                    if (segment.IndexOfAny(invalidChars) >= 0)
                    {
                        validationErrors.Add("Path must not contain invalid filename characters");
                        return false;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Keeps the FileSystemPropertyAttribute behaviour and only switches the editor to the
    /// file-system template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FilePathPropertyAttribute : FileSystemPropertyAttribute
    {
        public FilePathPropertyAttribute(string displayName)
            : base(displayName)
        {
            Editor = "FileSystemTemplate";
        }
    }

    public class FontFamilyConverter : IPropertyTextConverter
    {
        public FontFamilyConverter()
        {
        }

        /// <summary>
        /// Matches the text against the Source of each font in Globals.Instance.FontsList. With no
        /// match, value falls back to the first listed font, or null if the list is empty, and
        /// false reports that the text was not recognised.
        /// </summary>
        public bool FromText(string text, out object value)
        {
            foreach (var font in Globals.Instance.FontsList.Keys)
            {
                if (font.Source == text)
                {
                    value = font;
                    return true;
                }
            }

            value = Globals.Instance.FontsList.FirstOrDefault().Key;
            return false;
        }

        public string ToText(object value)
        {
            return ((FontFamily)value).Source;
        }
    }

    public class FontSizeConverter : IPropertyTextConverter
    {
        public FontSizeConverter()
        {
        }

        /// <summary>
        /// Pixels per point of the current project. Falls back to 1.0 when any link in the chain is
        /// null or the ratio is zero, so ToText never divides by zero.
        /// </summary>
        private static double ScaleDpi
        {
            get
            {
                var pixelsPerPoint = Globals.Instance?.MainWindowVM?.Project?.PixelsPerPoint ?? 1.0;
                return pixelsPerPoint != 0 ? pixelsPerPoint : 1.0;
            }
        }

        /// <summary>
        /// Text is in points and the stored value is scaled. With 1.5 pixels per point, "12" is
        /// stored as 18, and ToText turns 18 back into "12". Parsing follows the current culture.
        /// </summary>
        public bool FromText(string text, out object? value)
        {
            if (double.TryParse(text, out var result))
            {
                value = result * ScaleDpi;
                return true;
            }
            value = null;
            return false;
        }

        public string? ToText(object value)
        {
            return ((double)value / ScaleDpi).ToString();
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FontSizePropertyAttribute : PropertyAttribute
    {
        public FontSizePropertyAttribute(string displayName)
            : base(displayName)
        {
            Editor = "EntryTemplate";
            Converter = new FontSizeConverter();
        }

        /// <summary>
        /// Min and Max can be overridden through named arguments on the attribute.
        /// </summary>
        private double _min = 0;

        public double Min
        {
            get => _min; set
            {
                _min = value;
            }
        }

        private double _max = 35791.39406666667;

        public double Max
        {
            get => _max; set
            {
                _max = value;
            }
        }


        /// <summary>
        /// Doubles are compared with Min and Max directly, strings are parsed first and then
        /// compared, and anything else, null included, is rejected as not a number.
        /// </summary>
        public override bool Validate(object? value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();

            if (value is double)
            {
                var doubleValue = (double)value;
                if (doubleValue < Min || doubleValue > Max)
                {
                    validationErrors.Add("Value must be a number between " + Min.ToString() + " and " + Max.ToString() + "pt");
                    return false;
                }
            }
            else if (value is string)
            {
                var strValue = (string)value;
                if (double.TryParse(strValue, out var doubleValue))
                {
                    if (doubleValue < Min || doubleValue > Max)
                    {
                        validationErrors.Add("Value must be a number between " + Min.ToString() + " and " + Max.ToString() + "pt");
                        return false;
                    }
                }
                else
                {
                    validationErrors.Add("Value must be a number");
                    return false;
                }
            }
            else
            {
                validationErrors.Add("Value must be a number");
                return false;
            }
            return true;
        }
    }
}
