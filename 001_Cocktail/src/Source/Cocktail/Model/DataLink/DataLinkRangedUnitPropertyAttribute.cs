/*
 * Data-link property attribute for a double that it compares in raw units but reports in the error
 * text divided by units per inch. It sets an inner editor key and a UnitConverter, with Min and
 * Max defaulting to 0 and 150000.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Velmetix.Core;


namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkRangedUnitPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkRangedUnitPropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkRangedUnitPropertyAttribute_002.del41;
            InnerConverter = new Model.UnitConverter();
        }

        public double Min
        {
            get { return min; }
            set { min = value; }
        }

        public double Max
        {
            get { return max; }
            set { max = value; }
        }

        /// <summary>
        /// Forwards to UnitConverter.unitsPerInch, which the error messages use to convert the raw
        /// limits.
        /// </summary>
        static double unitsPerInch()
        {
            return UnitConverter.unitsPerInch();
        }

        /// <summary>
        /// Unwraps a DataLink&lt;double&gt; and compares a double, or a parsed string, against the
        /// raw Min and Max. Other types, including null, fail with a type message.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            validationErrors = new System.Collections.Generic.List<string>();
            if (value is DataLink<System.Double> linked)
                value = linked.DesignValue;

            if (value is System.Double v)
            {
                if (v < Min || v > Max)
                {
                    // Only the message is converted. If unitsPerInch returned 100, the default
                    // limits would read 0 and 1500, while the test still runs on the raw value.
                    validationErrors.Add(DataLinkRangedUnitPropertyAttribute_002.del42 +
                        (Min/unitsPerInch()).ToString() + DataLinkRangedUnitPropertyAttribute_002.del43 + (Max/unitsPerInch()).ToString() + DataLinkRangedUnitPropertyAttribute_002.del44);
                    return false;
                }
            }
            else
            {
                if (value is string str)
                {
                    // Strings parse with the current culture and are taken as raw units, not as
                    // the converted values the message shows.
                    if (System.Double.TryParse(str, out System.Double d))
                    {
                        if (d < Min || d > Max)
                        {
                            validationErrors.Add(DataLinkRangedUnitPropertyAttribute_002.del42 +
                                 (Min/unitsPerInch()).ToString() + DataLinkRangedUnitPropertyAttribute_002.del43 + (Max / unitsPerInch()).ToString() + DataLinkRangedUnitPropertyAttribute_002.del44);
                            return false;
                        }
                    }
                    else
                    {
                        validationErrors.Add(DataLinkRangedUnitPropertyAttribute_002.del46);
                        return false;
                    }
                }
                else
                {
                    validationErrors.Add(DataLinkRangedUnitPropertyAttribute_002.del47);
                    return false;
                }
            }
            return true;
        }

        private double min = 0;
        private double max = 150000;
    }
}
