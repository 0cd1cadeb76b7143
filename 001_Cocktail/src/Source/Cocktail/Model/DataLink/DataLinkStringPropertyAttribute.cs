/*
 * Data-link property attribute that only sets an inner editor key on top of the base defaults,
 * with no validation.
 */
namespace Cocktail.Model
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkStringPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkStringPropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkStringPropertyAttribute_002.del53;
        }
    }
}
