/*
 * Data-link property attribute for font sizes that sets an inner editor key and a
 * FontSizeConverter. It checks values against an inclusive Min..Max range, with Min defaulting to
 * 0.
 */
namespace Cocktail.Model
{
    using System;
    using System.Collections.Generic;
    using Velmetix.Core;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkFontSizePropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkFontSizePropertyAttribute(string displayName)
            : base(displayName)
        {
            this.InnerEditor = DataLinkFontSizePropertyAttribute_002.del45;
            InnerConverter = new FontSizeConverter();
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
        /// Unwraps a DataLink&lt;double&gt; to its design value, then accepts a double, or a string
        /// that parses as a double, when it lies within the range. Any other type, including null
        /// or a boxed int, fails with its own message.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();
            if (value is DataLink<System.Double> linked)
                value = linked.DesignValue;

            if (value is System.Double v)
            {
                if (v < Min || v > Max)
                {
                    // The message formats Min and Max with the current culture's default number
                    // formatting.
                    validationErrors.Add(DataLinkFontSizePropertyAttribute_002.del42 +
                        Min.ToString() + DataLinkFontSizePropertyAttribute_002.del43 + Max.ToString() + DataLinkFontSizePropertyAttribute_002.del44);
                    return false;
                }
            }
            else
            {
                // Strings go through Double.TryParse with the current culture. With the defaults,
                // "12" parses to 12, lies between 0 and Max and passes; "-1" fails the range
                // check; "abc" gets the parse error.
                if (value is string str)
                {
                    if (System.Double.TryParse(str, out System.Double d))
                    {
                        if (d < Min || d > Max)
                        {
                            validationErrors.Add(DataLinkFontSizePropertyAttribute_002.del42 +
                                Min.ToString() + DataLinkFontSizePropertyAttribute_002.del43 + Max.ToString() + DataLinkFontSizePropertyAttribute_002.del44);
                            return false;
                        }
                    }
                    else
                    {
                        validationErrors.Add(DataLinkFontSizePropertyAttribute_002.del46);
                        return false;
                    }
                }
                else
                {
                    validationErrors.Add(DataLinkFontSizePropertyAttribute_002.del47);
                    return false;
                }
            }
            return true;
        }

        private double min;
        private double max = 35791.39406666667;
    }
}
