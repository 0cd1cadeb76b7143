/*
 * An attribute for Color properties. It sets "ColorEditor" as the editor and "ColorPicker" as the
 * extended editor, turns on DefaultsExpanded, and converts values with MediaColorConverter.
 * AllowAlpha, ShowSwatches and ShowHarmonies default to true and are only stored here.
 */
using System;

namespace Velmetix.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColorPropertyAttribute : PropertyAttribute
    {
        private bool _allowAlpha = true;
        private bool _showSwatches = true;
        private bool _showHarmonies = true;

        public ColorPropertyAttribute(string displayName) : base(displayName)
        {
            Editor = "ColorEditor";
            ExtendedEditor = "ColorPicker";
            DefaultsExpanded = true;
            Converter = new MediaColorConverter();
        }

        public bool AllowAlpha
        {
            get => _allowAlpha;
            set => _allowAlpha = value;
        }

        public bool ShowSwatches
        {
            get => _showSwatches;
            set => _showSwatches = value;
        }

        public bool ShowHarmonies
        {
            get => _showHarmonies;
            set => _showHarmonies = value;
        }
    }
}
