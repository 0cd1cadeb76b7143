/*
 * Data-link property attribute for a double limited to an inclusive range, 0 to 1 by default. It
 * also has a Step of 0.1 that Validate does not use, and it sets an inner editor key but no
 * converter.
 */
using System;
using System.Collections.Generic;
using Velmetix.Core;


namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkRangedFloatPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkRangedFloatPropertyAttribute(string displayName)
            : base(displayName)
        {
            InnerEditor = DataLinkRangedFloatPropertyAttribute_002.del40;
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

        public double Step
        {
            get { return step; }
            set { step = value; }
        }

        /// <summary>
        /// Unwraps a DataLink&lt;double&gt;, then checks a double directly, or a string after
        /// Double.TryParse with the current culture. With the defaults, 0.5 passes, 1.2 fails with
        /// the range message and "abc" fails with the parse message.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            // A fresh list is created on every call, so a passing value returns true with an empty
            // list.
            validationErrors = new System.Collections.Generic.List<string>();
            if (value is DataLink<System.Double> linked)
                value = linked.DesignValue;

            if (value is System.Double v)
            {
                if (v < Min || v > Max)
                {
                    // Min and Max are formatted with the current culture when the message is
                    // built.
                    validationErrors.Add(DataLinkRangedFloatPropertyAttribute_002.del42 +
                        Min.ToString() + DataLinkRangedFloatPropertyAttribute_002.del43 + Max.ToString() + DataLinkRangedFloatPropertyAttribute_002.del44);
                    return false;
                }
            }
            else
            {
                if (value is string str)
                {
                    if (System.Double.TryParse(str, out System.Double d))
                    {
                        if (d < Min || d > Max)
                        {
                            validationErrors.Add(DataLinkRangedFloatPropertyAttribute_002.del42 +
                                Min.ToString() + DataLinkRangedFloatPropertyAttribute_002.del43 + Max.ToString() + DataLinkRangedFloatPropertyAttribute_002.del44);
                            return false;
                        }
                    }
                    else
                    {
                        validationErrors.Add(DataLinkRangedFloatPropertyAttribute_002.del46);
                        return false;
                    }
                }
                else
                {
                    // Any other type lands here, including null and a boxed int such as 1, because
                    // the pattern only matches a boxed double.
                    validationErrors.Add(DataLinkRangedFloatPropertyAttribute_002.del47);
                    return false;
                }
            }
            return true;
        }

        private double min = 0;
        private double max = 1;
        private double step = .1;
    }
}
