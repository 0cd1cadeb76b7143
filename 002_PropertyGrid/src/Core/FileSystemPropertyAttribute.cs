using System;
using System.Collections.Generic;
using System.IO;

namespace Velmetix.Core {
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class FileSystemPropertyAttribute : PropertyAttribute {
        private bool openMode;
        /// <summary>
        /// Pairs of display text and pattern separated by '|', as the file dialogs expect. Matches
        /// all files unless overridden.
        /// </summary>
        private string filter = "All files (*.*)|*.*";
        private string defaultDirectory;
        private string lastUsedKey;

        protected FileSystemPropertyAttribute(string displayName) : base(displayName) { }

        public string Filter {
            get => filter;
            set => filter = value;
        }

        public bool OpenMode {
            get => openMode;
            set => openMode = value;
        }

        public string DefaultDirectory {
            get => defaultDirectory;
            set => defaultDirectory = value;
        }

        /// <summary>
        /// If set, line from the properties will be saved to / loaded from the settings
        /// </summary>
        public string LastUsedKey {
            get => lastUsedKey;
            set => lastUsedKey = value;
        }

        public override bool Validate(object value, out ICollection<string> validationErrors) {
            validationErrors = new List<string>();

            string path = PathOf(value);

            // Null, blank or whitespace paths always pass, so an empty value is allowed.
            // Subclasses with ChecksExistence off accept any path.
            if (!ChecksExistence || string.IsNullOrWhiteSpace(path) || Exists(path)) {
                return true;
            }

            validationErrors.Add(Describe(path));
            return false;
        }

        /// <summary>
        /// Non-string values are checked through their ToString form. Null yields null, which then
        /// passes as blank.
        /// </summary>
        protected static string PathOf(object value) {
            return value switch {
                null => null,
                string str => str,
                _ => value.ToString(),
            };
        }

        /// <summary>
        /// Override to false (for folders) so a directory path does not fail existence validation
        /// </summary>
        protected virtual bool ChecksExistence => true;

        /// <summary>
        /// Any exception during the check counts as not existing, so Validate reports the path
        /// instead of throwing.
        /// </summary>
        protected virtual bool Exists(string path) {
            try {
                return File.Exists(path);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The message shown when the file is missing
        /// </summary>
        protected virtual string Describe(string path) => "File not found: " + path;
    }
}
