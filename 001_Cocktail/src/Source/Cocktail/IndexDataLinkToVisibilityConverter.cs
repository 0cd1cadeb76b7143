/*
 * Decides whether an item at a data-driven index is visible, by comparing that index with an item
 * count. It starts from a fixed initial index. When a data source and search column are bound, it
 * may replace that index with a cell value. In Mapped mode the cell is matched against value maps;
 * in Direct mode the cell is parsed itself. Conversion problems are logged as warnings and fall
 * back to the initial index.
 */
using Cocktail.Model;
using Cocktail.Model.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
#nullable enable
namespace Cocktail
{
    public class IndexDataLinkToVisibilityConverter : DataLinkToValueConveter
    {
        public IndexDataLinkToVisibilityConverter()
        {
        }

        /// <summary>
        /// Expected values, in order: link type, initial index, map column, value maps, data
        /// source, search column, query and item count. A first value that is not a LinkType gives
        /// UnsetValue.
        /// </summary>
        public override object Convert(object[] value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value[0] is LinkType linkType)
            {
                int initIndex = BindingValue.IntOr(value[1], 0);

                string? mapColumn = value[2] as string;
                var valueMaps = value[3] as IEnumerable<ValueMap>;
                var dataSource = value[4] as DataSource;
                var searchColumn = value[5] as string;

                string? query = value[6] as string;

                int itemCount = BindingValue.IntOr(value[7], 0);

                // Stays at the initial index unless a data lookup below succeeds, so a missing
                // source, column or matching map quietly keeps it.
                object? binding = initIndex;

                if (dataSource != null && searchColumn is not null)
                {
                    if (linkType == LinkType.Mapped
                        && !string.IsNullOrEmpty(mapColumn))
                    {
                        if (valueMaps != null)
                        {
                            object? currentValue = dataSource.GetCell(mapColumn, searchColumn, query, true);
                            if (currentValue is string sv)
                            {
                                // Uses the first map whose ColumnValue equals the cell text
                                // exactly. With no match, the index stays unchanged and no warning
                                // is logged.
                                var map = valueMaps.FirstOrDefault(a => a.ColumnValue == sv);
                                if (map != null)
                                {
                                    binding = ConvertToType(map.Value, typeof(int));
                                    if (binding == null)
                                    {
                                        binding = initIndex;
                                        Globals.Instance.Log.Warning($"The value \"{sv}\" " +
                                                $"for column \"{mapColumn}\" " +
                                                $"(Select Item {searchColumn}) " +
                                                $"could not be converted to int. Using the value {initIndex.ToString()} instead.");
                                    }
                                }
                            }
                        }
                    }
                    else if (linkType == LinkType.Direct
                                && !string.IsNullOrEmpty(mapColumn))
                    {
                        // Get the value in the column
                        object? currentValue = dataSource.GetCell(mapColumn, searchColumn, query, true);
                        
                        // A cell value that is not a string leaves the initial index without a
                        // warning. An empty string is logged.
                        if (currentValue is string sv)
                        {
                            if (!string.IsNullOrEmpty(sv))
                            {
                                // Try to convert it to int
                                binding = ConvertToType(sv, typeof(int));
                                if (binding == null)
                                {
                                    binding = initIndex;
                                    Globals.Instance.Log.Warning($"The value \"{sv}\" " +
                                                            $"for column \"{mapColumn}\" " +
                                                            $"(Select Item {searchColumn}) " +
                                                            $"could not be converted to int. Using the value {initIndex.ToString()} instead.");
                                }
                            }
                            else // currentValue is empty or null
                            {
                                Globals.Instance.Log.Warning($"There is no value " +
                                                        $"for column \"{mapColumn}\" " +
                                                        $"corresponding to the value for Select Item ({searchColumn}. Using the value {initIndex.ToString()} instead.");
                            }
                        }
                    }
                }

                // Reads the chosen value as an int, falling back to the initial index.
                var i = BindingValue.IntOr(binding, initIndex);
                // For example, with 3 items a cell value of "2" is Visible and "3" or "5" is
                // Collapsed.
                if (itemCount > i)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
