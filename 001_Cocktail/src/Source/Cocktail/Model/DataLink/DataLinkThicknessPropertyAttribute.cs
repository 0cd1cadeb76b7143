/*
 * Data-link property attribute that sets both an inner editor key and an inner extended editor
 * key. It leaves the base converter null and recursion off.
 */
namespace Cocktail.Model
{
    using Velmetix.Core;
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkThicknessPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkThicknessPropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkThicknessPropertyAttribute_002.del29;
            this.InnerExtendedEditor = DataLinkThicknessPropertyAttribute_002.del30;
        }
    }
}
