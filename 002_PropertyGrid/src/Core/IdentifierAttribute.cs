using System;

namespace Velmetix.Core {
    /// <summary>
    /// Used to label classes as identifiable for project saving / loading sequence. There can only be one instance of each class with the same identifier.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IdentifierAttribute : Attribute {
        /// <summary>
        /// Static and keyed per type, so numbering is shared by all attributes and continues for
        /// the life of the process.
        /// </summary>
        private static ObservableDictionary<Type, int> typeCounts = new ObservableDictionary<Type, int>();

        private string propertyName;
        public string PropertyName {
            get => propertyName;
            set => propertyName = value;
        }

        /// <summary>
        /// Default value of the property. {n} will be replaced with the instance's number (for example, {n}th entry becomes 0th entry for the first instance).
        /// </summary>
        private string defaultValue;
        public string Default {
            get => defaultValue;
            set => defaultValue = value;
        }

        private string type;
        /// <summary>
        /// Type of the value to save.
        /// </summary>
        public string Type {
            get => type;
            set => type = value;
        }

        public IdentifierAttribute(string propertyName) {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Get next available identifier according to the defaults
        /// </summary>
        internal string NextIdentifier(Type t) {
            // Without a Default no identifier is produced and the counter does not advance.
            if (string.IsNullOrEmpty(Default))
                return null;

            if (!typeCounts.ContainsKey(t))
                typeCounts[t] = 0;

            // Post-increment: the first call for a type yields 0, the second yields 1.
            int number = typeCounts[t]++;

            // Both "{n}" and "*" are replaced, e.g. Default "Item *" gives "Item 0" for the first
            // instance.
            return Default.Replace("{n}", number.ToString()).Replace("*", number.ToString());
        }
    }
}
