/*
 * A repeatable attribute that makes a property's row depend on the sibling named by PropertyName.
 * The grid binds the row's visibility or enabled state to that sibling's Value and passes Value to
 * the converter. Visible and Default are aliases of Hide, so they behave the same.
 */
using System;

namespace Velmetix.Core
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependantAttribute : Attribute
    {
        public enum DependantType
        {
            Hide,
            Disable,
            Visible = Hide,
            Default = Hide
        }

        private string _propName;
        private object _value;
        private DependantType _type;

        public DependantAttribute(string propertyName, object value = null, DependantType type = DependantType.Hide)
        {
            PropertyName = propertyName;
            Value = value;
            Type = type;
        }

        public string PropertyName
        {
            get { return _propName; }
            set { _propName = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public DependantType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
