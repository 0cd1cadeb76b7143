/*
 * Decides whether a link element is visible from eight bound values: link type, default value,
 * field name, value maps, data source, record key, qualifier and threshold. A Direct link reads
 * the field's text from the data source and converts it to an int. A Mapped link reads the field
 * text, finds the first value map whose ColumnValue matches it and converts that map's Value. Any
 * missing input or failed read keeps the default. The element is Visible only when the resulting
 * value is strictly above the threshold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Cocktail.Model;
using Cocktail.Model.Data;

namespace App.Views
{
    public class LinkVisibilityConverter : MultiValueConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any first value that is not a LinkType yields UnsetValue, so the binding falls back
            // to its own fallback value.
            if (values[0] is LinkType)
            {
                LinkType linkType = (LinkType)values[0];
                int defaultValue = (int)values[1];
                string field = values[2] as string;
                string qualifier = values[6] as string;
                int threshold = (int)values[7];
                // result starts as the boxed default, so every path that cannot read a value still
                // ends with an int to compare.
                object result = defaultValue;

                DataSource dataSource = values[4] as DataSource;
                if (dataSource != null)
                {
                    string key = values[5] as string;
                    if (key != null)
                    {
                        if (linkType == LinkType.Mapped && !string.IsNullOrEmpty(field))
                        {
                            IEnumerable<ValueMap> valueMaps = values[3] as IEnumerable<ValueMap>;
                            if (valueMaps != null)
                            {
                                string columnValue = dataSource.GetFieldValue(field, key, qualifier, true) as string;
                                if (columnValue != null)
                                {
                                    // Matching uses string ==, so it is exact and case-sensitive;
                                    // a column value with no matching map keeps the default
                                    // without a warning.
                                    ValueMap map = valueMaps.FirstOrDefault(m => m.ColumnValue == columnValue);
                                    if (map != null)
                                    {
                                        // A conversion that yields null falls back to the default
                                        // and logs a warning.
                                        result = ConvertValueToType(map.Value, typeof(int));
                                        if (result == null)
                                        {
                                            result = defaultValue;
                                            AppSession.Instance.Log.Warning("Unable to read link value of " + field + " from " + key);
                                        }
                                    }
                                }
                            }
                        }
                        else if (linkType == LinkType.Direct && !string.IsNullOrEmpty(field))
                        {
                            string text = dataSource.GetFieldValue(field, key, qualifier, true) as string;
                            if (text != null)
                            {
                                // Empty text keeps the default but still logs, unlike a null read,
                                // which keeps the default silently.
                                if (!string.IsNullOrEmpty(text))
                                {
                                    result = ConvertValueToType(text, typeof(int));
                                    if (result == null)
                                    {
                                        result = defaultValue;
                                        AppSession.Instance.Log.Warning("Unable to read link value of " + field + " from " + key);
                                    }
                                }
                                else
                                {
                                    AppSession.Instance.Log.Warning("Unable to read link value of " + field + " from " + key);
                                }
                            }
                        }
                    }
                }

                int linkValue = (int)result;
                // Strictly greater: with threshold 0, a value of 0 gives Collapsed and a value of
                // 1 gives Visible.
                if (threshold < linkValue)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
