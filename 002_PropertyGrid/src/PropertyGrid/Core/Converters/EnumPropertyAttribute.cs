/*
 * An attribute that selects the "ComboBox" editor and stores every value of the given enum type.
 * Enum.GetValues throws ArgumentException when the type is not an enum.
 */
using System;

namespace Velmetix.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumPropertyAttribute : PropertyAttribute
    {
        private Array _values;

        public EnumPropertyAttribute(string displayName, Type enumType) : base(displayName)
        {
            Values = Enum.GetValues(enumType);
            Editor = "ComboBox";
        }

        public Array Values
        {
            get { return _values; }
            set { _values = value; }
        }
    }
}
