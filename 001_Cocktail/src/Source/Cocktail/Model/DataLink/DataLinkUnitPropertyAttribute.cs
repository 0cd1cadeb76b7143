/*
 * Data-link property attribute that sets an inner editor key and a UnitConverter, and can refuse
 * negative values when AllowNegative is turned off.
 */
using System;
using System.Collections.Generic;
using Velmetix.Core;


namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkUnitPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkUnitPropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkUnitPropertyAttribute_002.del31;
            InnerConverter = new UnitConverter();
        }

        public bool AllowNegative
        {
            get { return allowNegative; }
            set { allowNegative = value; }
        }

        /// <summary>
        /// With AllowNegative at its default of true, this returns true for any input, even null or
        /// unparsable text, because every check sits inside the flag test.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            validationErrors = new System.Collections.Generic.List<string>();
            if (value is DataLink<System.Double> linked)
                value = linked.DesignValue;

            if (!AllowNegative)
            {
                if (value is System.Double v)
                {
                    if (v < 0)
                    {
                        validationErrors.Add(DataLinkUnitPropertyAttribute_002.del32);
                        return false;
                    }
                }
                else
                {
                    // Strings parse with the current culture. With AllowNegative false, "-2" fails
                    // the sign check, "0" passes because only values below zero are refused, and
                    // "abc" fails to parse.
                    if (value is string str)
                    {
                        if (System.Double.TryParse(str, out System.Double d))
                        {
                            if (d < 0)
                            {
                                validationErrors.Add(DataLinkUnitPropertyAttribute_002.del32);
                                return false;
                            }
                        }
                        else
                        {
                            validationErrors.Add(DataLinkUnitPropertyAttribute_002.del46);
                            return false;
                        }
                    }
                    else
                    {
                        // Any other type, including null, is refused here only when negatives are
                        // disallowed.
                        validationErrors.Add(DataLinkUnitPropertyAttribute_002.del47);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Negatives are allowed unless the attribute is applied with AllowNegative = false.
        /// </summary>
        private bool allowNegative = true;
    }
}
