/*
 * Data-link property attribute that sets an inner editor key and a Lines count, which starts at 3
 * and can be overridden by a named argument where the attribute is applied.
 */
namespace Cocktail.Model
{
    using Velmetix.Core;
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkExtendedStringPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkExtendedStringPropertyAttribute(string displayName)
            : base(displayName)
        {
            Lines = 3;
            InnerEditor = DataLinkExtendedStringPropertyAttribute_002.del35;
        }

        public int Lines
        {
            get { return lines; }
            set { lines = value; }
        }

        private int lines;
    }
}
