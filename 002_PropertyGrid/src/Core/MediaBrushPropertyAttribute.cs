using System;

namespace Velmetix.Core
{
    /// <summary>
    /// A WPF brush, edited with the brush editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MediaBrushPropertyAttribute : PropertyAttribute
    {
        public MediaBrushPropertyAttribute(string displayName) : base(displayName)
        {
            Editor = "MediaBrushEditor";
        }
    }
}
