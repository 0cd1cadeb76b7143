namespace Velmetix.Core {
    public class FolderPropertyAttribute : FileSystemPropertyAttribute {
        public FolderPropertyAttribute(string displayName) : base(displayName) {
            // Chooses the folder picker editor. Unlike files, folders are never checked for
            // existence.
            Editor = "FolderPicker";
        }

        // The target is a directory, not a file, so the file-existence validation must not flag a path that exists.
        protected override bool ChecksExistence => false;
    }
}
