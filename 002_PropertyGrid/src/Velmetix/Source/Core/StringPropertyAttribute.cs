/*
 * Marks a property for the grid and makes it use the "StringTextBoxWithColor" editor.
 */
using System;

namespace Velmetix.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class StringPropertyAttribute : PropertyAttribute
    {
        public StringPropertyAttribute(string displayName) : base(displayName)
        {
            this.Editor = "StringTextBoxWithColor";
        }
    }
}
