/*
 * Property attribute with the same Editor setup and AllowVariant and AllowDataSource flags as the
 * data-source column attribute, plus a Validate that refuses a missing value.
 */
using Velmetix.Core;
using System;
using System.Collections.Generic;


namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourceNonNullableProperty : Velmetix.Core.PropertyAttribute
    {
        public DataSourceNonNullableProperty(string displayName) : base(displayName)
        {
            AllowVariant = true;
            AllowDataSource = true;
            Editor = DataSourceNonNullableProperty_002.del59;
        }

        public bool AllowVariant
        {
            get { return _allowVariant; }
            set { _allowVariant = value; }
        }
        private bool _allowVariant;

        public bool AllowDataSource
        {
            get { return _allowDataSource; }
            set { _allowDataSource = value; }
        }
        private bool _allowDataSource;

        /// <summary>
        /// Fails for null, or for a string exactly equal to one constant; string == compares
        /// ordinally and case-sensitively. Every other value, of any type, passes, and the error
        /// text starts with the property's DisplayName.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();
            if (value == null || (value is string text && text == DataSourceNonNullableProperty_002.del60))
            {
                validationErrors.Add(DisplayName + DataSourceNonNullableProperty_002.del61);
                return false;
            }
            return true;
        }
    }
}
