/*
 * Turns a layer's link settings into a Visibility. An enable override on the layer wins. Otherwise
 * the directly bound value is used, unless a data source and table let it be replaced by cell
 * data. Mapped links look the cell text up in the value maps and use the matching map's value,
 * while Direct links parse the cell text as a Boolean. The result is Visible only when the final
 * value is the Boolean true.
 */
#nullable enable
using Cocktail.Model;
using Cocktail.Model.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;

namespace App.Views;

public sealed class LinkTypeEnabledConverter : MultiValueConverterBase
{
    /// <summary>
    /// Handles null checking of values, resolving mappings etc.
    /// </summary>
    /// <param name="values">Contains linkType, direct value, data column, mapping items, dataSource, data table, altData and, at index 8, a LayerViewModel instance</param>
    public override Object? Convert(
        [NotNull, AllowNull] Object?[] values,
        Type targetType,
        Object? parameter,
        CultureInfo culture
    ) {
        // Once the first value is a LinkType, indexes up to 8 are read, so the binding must supply
        // at least nine values.
        if (values[0] is LinkType linkType)
        {
            Object? directValue = values[1];
            String? dataColumn = values[2] as String;
            DataSource? dataSource = values[4] as DataSource;
            String? altData = values[6] as String;
            LayerViewModel? layer = values[8] as LayerViewModel;
            // The override skips every data lookup, so an overridden layer's visibility depends
            // only on IsEnabledOverrideValue.
            if (layer != null && layer.IsEnabledOverridden)
            {
                return layer.IsEnabledOverrideValue ? Visibility.Visible : Visibility.Collapsed;
            }
            // v starts as the direct value and is replaced only when a lookup succeeds; a missing
            // cell, missing map entry or failed parse falls back to it.
            Object? v = directValue;
            if (dataSource != null)
            {
                String? dataTable = values[5] as String;
                if (dataTable != null)
                {
                    if (linkType == LinkType.Mapped && !String.IsNullOrEmpty(dataColumn))
                    {
                        // Mapped linktype and a non-null datacolumn
                        if (values[3] is IEnumerable<ValueMap> mappings)
                        {
                            String? value = dataSource.GetCellData(
                                dataColumn,
                                dataTable,
                                altData,
                                true
                            ) as String;
                            if (value != null)
                            {
                                // The first map whose ColumnValue equals the cell text wins. For
                                // example, cell text "yes" with maps yes→true and no→false gives
                                // true.
                                ValueMap? targetValue = mappings.FirstOrDefault(m => m.ColumnValue == value);
                                if (targetValue != null)
                                {
                                    v = targetValue.Value;
                                }
                            }
                        }
                    }
                    else if (linkType == LinkType.Direct && !String.IsNullOrEmpty(dataColumn))
                    {
                        // Direct linktype and a non-null datacolumn.
                        String? value = dataSource.GetCellData(
                            dataColumn,
                            dataTable,
                            altData,
                            true
                        ) as String;
                        // Cell text that Boolean.TryParse rejects, such as "1", keeps the direct
                        // value.
                        if (value != null && Boolean.TryParse(value, out Boolean parsed))
                        {
                            v = parsed;
                        }
                    }
                }
            }
            return ToVisibility(v, targetType);
        }
        return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Any value that is not a boxed Boolean, null included, gives Collapsed; targetType is not
    /// used.
    /// </summary>
    protected override Object? ToVisibility(
        [NotNull, AllowNull] Object? value,
        Type targetType
    ) => (value as Boolean? ?? false) ? Visibility.Visible : Visibility.Collapsed;
}
