/*
 * Data-link property attribute for an int limited to an inclusive range, 0 to int.MaxValue by
 * default. It also has a SliderMax of 12 that Validate does not read, and it sets an inner editor
 * key but no converter.
 */
using System;
using System.Collections.Generic;
using Velmetix.Core;


namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkRangedIntPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkRangedIntPropertyAttribute(string displayName)
            : base(displayName)
        {
            InnerEditor = DataLinkRangedIntPropertyAttribute_002.del48;
        }

        public int Min
        {
            get { return min; }
            set { min = value; }
        }

        public int Max
        {
            get { return max; }
            set { max = value; }
        }

        public int SliderMax
        {
            get { return sliderMax; }
            set { sliderMax = value; }
        }

        /// <summary>
        /// Unwraps a DataLink&lt;int&gt;, then accepts an int, or a string that Int32.TryParse
        /// reads, when it lies within Min..Max. Everything else, including null and a boxed double,
        /// fails.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();
            if (value is DataLink<System.Int32> linked)
                value = linked.DesignValue;

            if (value is System.Int32 v)
            {
                if (v < Min || v > Max)
                {
                    // With the defaults, the message reports 0 and 2147483647.
                    validationErrors.Add(DataLinkRangedIntPropertyAttribute_002.del42 +
                        Min.ToString() + DataLinkRangedIntPropertyAttribute_002.del43 + Max.ToString() + DataLinkRangedIntPropertyAttribute_002.del44);
                    return false;
                }
            }
            else
            {
                if (value is string str)
                {
                    // Int32.TryParse rejects decimals and values beyond the int range, so "3.5"
                    // and "3000000000" take the parse-error branch. "-4" parses and then fails the
                    // range check against the default Min of 0.
                    if (System.Int32.TryParse(str, out System.Int32 d))
                    {
                        if (d < Min || d > Max)
                        {
                            validationErrors.Add(DataLinkRangedIntPropertyAttribute_002.del42 +
                                Min.ToString() + DataLinkRangedIntPropertyAttribute_002.del43 + Max.ToString() + DataLinkRangedIntPropertyAttribute_002.del44);
                            return false;
                        }
                    }
                    else
                    {
                        validationErrors.Add(DataLinkRangedIntPropertyAttribute_002.del46);
                        return false;
                    }
                }
                else
                {
                    validationErrors.Add(DataLinkRangedIntPropertyAttribute_002.del47);
                    return false;
                }
            }
            return true;
        }

        private int min = 0;
        /// <summary>
        /// Max starts at the largest int, so by default only negative numbers fail the range test.
        /// </summary>
        private int max = int.MaxValue;
        private int sliderMax = 12;
    }
}
