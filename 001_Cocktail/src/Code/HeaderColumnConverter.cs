/*
 * Links a header string and a set of DataSourceColumn objects in a WPF multi-binding: it finds the
 * column whose header matches, and on the way back writes the chosen column's header to the first
 * source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Cocktail.Model.Data;

namespace App.Views;

public sealed class HeaderColumnConverter : IMultiValueConverter {
    public object? Convert(object[] values,Type targetType,object? parameter,CultureInfo culture) {
        object? header = values[0];
        if (header is string expectedHeader) {
            if (values[1] is IEnumerable<DataSourceColumn> source) {
                // Matching is exact and case-sensitive; if no column matches, this returns null
                // rather than UnsetValue.
                return source.FirstOrDefault(o => o.Header == expectedHeader);
            }
        }
        // Reached when the first value isn't a string or the second isn't a column sequence.
        return DependencyProperty.UnsetValue;
    }

    public object?[] ConvertBack(object? value,Type[] targetTypes,object? parameter,CultureInfo culture) {
        object?[] result = new object?[2];
        if (value is DataSourceColumn column) {
            result[0] = column.Header;
            // DoNothing leaves the column collection's source unchanged.
            result[1] = Binding.DoNothing;
            return result;
        }
        result[0] = ResourceStrings.Lookup(66522188);
        result[1] = Binding.DoNothing;
        return result;
    }
}
