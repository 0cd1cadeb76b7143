using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Velmetix.Core;

namespace App.Views
{
    /// <summary>
    /// A converter that joins a text with an optional caption
    /// </summary>
    public sealed class TextJoinConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a set of strings containing a name, an alternative name, and a caption
        /// into a single text.
        /// <para>
        /// The name is used if it is set, otherwise the alternative name. If a caption is set,
        /// it is appended to the text.
        /// </para>
        /// </summary>
        /// <param name="values">the name, alternative name, and caption from the bindings, in that order</param>
        /// <param name="targetType">the type to convert to. In this case, only strings</param>
        /// <param name="parameter">extra information. Not used in this converter</param>
        /// <param name="culture">culture information for the conversion</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least three values are expected, and fewer throws IndexOutOfRangeException.
            // Values that are not strings count as absent.
            string tag = null;

            // Only null falls through to the alternative name. An empty-string name is still taken
            // and hides the alternative.
            var name = values[0] as string;
            if (name != null)
            {
                tag = name;
            }
            else
            {
                var ann = values[1] as string;
                if (ann != null)
                {
                    tag = ann;
                }
            }

            var caption = values[2] as string;
            if (caption != null)
            {
                // The caption is placed between two looked-up strings and appended. With no name
                // and no alternative, the result is only the wrapped caption.
                tag = tag + ResourceStrings.Lookup(66521637) + caption + ResourceStrings.Lookup(66521682);
            }

            // When there is no name, no alternative and no caption, UnsetValue is returned so the
            // binding uses its FallbackValue instead of an empty string.
            if (!string.IsNullOrEmpty(tag))
            {
                return tag;
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not supported in this converter.
        /// </summary>
        /// <param name="value">N / A</param>
        /// <param name="targetTypes">N / A</param>
        /// <param name="parameter">N / A</param>
        /// <param name="culture">N / A</param>
        /// <exception cref="NotSupportedException">N / A</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
