/*
 * Data-link property attribute that only sets an inner editor key, adding no validation and no
 * converter to the base defaults.
 */
namespace Cocktail.Model
{
    using Velmetix.Core;
    using System;
    using System.Windows;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkFloatPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkFloatPropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkFloatPropertyAttribute_002.del39;
        }
    }
}
