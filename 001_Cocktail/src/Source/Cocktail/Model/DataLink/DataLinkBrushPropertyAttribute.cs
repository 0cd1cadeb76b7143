/*
 * Data-link property attribute that sets its own inner editor key and turns AllowRecursion back on
 * after the base constructor has turned it off.
 */
namespace Cocktail.Model
{
    using Velmetix.Core;
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkBrushPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkBrushPropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkBrushPropertyAttribute_002.del33;
			AllowRecursion = true;
        }
    }
}
