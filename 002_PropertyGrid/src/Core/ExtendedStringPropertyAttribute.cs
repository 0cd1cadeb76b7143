/*
 * Property attribute that selects the ExtendedTextBox editor for a string property, with a Lines
 * setting that defaults to 2.
 */
using System;

namespace Velmetix.Core {
    [AttributeUsage(AttributeTargets.Property)]
    public class ExtendedStringPropertyAttribute : PropertyAttribute {
        private int lines;

        public ExtendedStringPropertyAttribute(string displayName) : base(displayName) {
            Lines = 2;
            Editor = "ExtendedTextBox";
        }

        public int Lines {
            get => lines;
            set => lines = value;
        }
    }
}
