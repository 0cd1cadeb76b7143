/*
 * Data-link property attribute that sets an inner editor key and carries the full list of values
 * of one enum type for the property it marks.
 */
namespace Cocktail.Model
{
    using Velmetix.Core;
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkEnumPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkEnumPropertyAttribute(string displayName, Type enumType)
            : base(displayName)
        {
            // Enum.GetValues throws if enumType is not an enum type.
            Values = Enum.GetValues(enumType);
            InnerEditor = DataLinkEnumPropertyAttribute_002.del34;
        }

        public Array Values
        {
            get { return values; }
            set { values = value; }
        }
        private Array values;
    }
}
