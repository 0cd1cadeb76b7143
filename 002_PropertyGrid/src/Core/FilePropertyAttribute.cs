/*
 * File-system property attribute that selects the FilePicker editor.
 */
using System.Windows;

namespace Velmetix.Core {
    public class FilePropertyAttribute : FileSystemPropertyAttribute {
        public FilePropertyAttribute(string displayName) : base(displayName) {
            Editor = "FilePicker";
        }
    }
}
