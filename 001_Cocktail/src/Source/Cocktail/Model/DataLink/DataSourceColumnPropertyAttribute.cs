/*
 * Property attribute outside the data-link hierarchy that sets its own Editor key and adds no
 * validation. It carries two flags, AllowVariant and AllowDataSource, both true unless set
 * otherwise where the attribute is applied.
 */
using Velmetix.Core;
using System;

namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourceColumnPropertyAttribute : Velmetix.Core.PropertyAttribute
    {
        public DataSourceColumnPropertyAttribute(string displayName) : base(displayName)
        {
            AllowVariant = true;
            AllowDataSource = true;

            Editor = DataSourceColumnPropertyAttribute_002.del55;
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
    }
}
