/*
 * Data-link property attribute for font families that sets an inner editor key and a
 * FontFamilyConverter as its inner converter. It validates values against the font families
 * installed on the system.
 */
namespace Cocktail.Model
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using Velmetix.Core;

    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkFontFamilyPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkFontFamilyPropertyAttribute(string displayName)
            : base(displayName)
        {
            InnerEditor = DataLinkFontFamilyPropertyAttribute_002.del49;
            InnerConverter = new FontFamilyConverter();
        }

        /// <summary>
        /// Accepts a FontFamily, or a DataLink&lt;FontFamily&gt; with a non-null design value, only
        /// when Fonts.SystemFontFamilies contains it. The error list is created on every call, so a
        /// passing value returns true with an empty list.
        /// </summary>
        public override bool Validate(object value, out ICollection<string> validationErrors)
        {
            validationErrors = new List<string>();

            if (value is FontFamily fontFamily)
            {
                if (!System.Windows.Media.Fonts.SystemFontFamilies.Contains(fontFamily))
                {
                    validationErrors.Add(DataLinkFontFamilyPropertyAttribute_002.del50 +
                        fontFamily.Source + DataLinkFontFamilyPropertyAttribute_002.del51);
                    return false;
                }
                return true;
            }
            else
            {
                // A plain FontFamily never reaches this branch. A DataLink whose DesignValue is
                // null skips both checks and ends at the general error below.
                if (value is DataLink<FontFamily> linked)
                {
                    FontFamily ff = linked.DesignValue;
                    if (ff != null)
                    {
                        if (!System.Windows.Media.Fonts.SystemFontFamilies.Contains(ff))
                        {
                            validationErrors.Add(DataLinkFontFamilyPropertyAttribute_002.del50 +
                                ff.Source + DataLinkFontFamilyPropertyAttribute_002.del51);
                            return false;
                        }
                        return true;
                    }
                }
            }

            // Reached for null, for any other type (for example a font name passed as a string),
            // and for a DataLink with no design value.
            validationErrors.Add(DataLinkFontFamilyPropertyAttribute_002.del52);
            return false;
        }
    }
}
