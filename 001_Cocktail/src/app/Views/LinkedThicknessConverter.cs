namespace App.Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    using Cocktail.Model;
    using Cocktail.Model.Data;
    using Cocktail.Model.Layers;

    /// <summary>
    /// Binding converter to set padding up/down per movement amount.
    /// </summary>
    public sealed class LinkedThicknessConverter : MultiValueConverterBase
    {
        /// <summary>
        /// Returns a converted value.
        /// </summary>
        /// <param name="values">
        /// The values to convert. This array provides these values in this order:
        /// 0. LinkType value to use for a single link specific type
        /// 1. Source fall-thru direct specification for horizontal value
        /// 2. Mapped column name for horizontal movement
        /// 3. IEnumerable of ValueMap for mapping columnar direct values to horizontal movement amounts.
        /// 4. (Not used)
        /// 5. Source fall-thru direct specification for vertical value
        /// 6. Mapped column name for vertical movement
        /// 7. IEnumerable of ValueMap for mapping columnar direct values to vertical movement amounts.
        /// 8. The Data Source being used to select data from
        /// 9. The name of the data base to use (refer to the ILocalDatabaseFactory for more information).
        /// 10. (Optional) the criteria string for the mapped column values.
        /// </param>
        #pragma warning disable 1591
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            object linkValue;
            object horizontalFallback, verticalFallback;
            string horizontalColumn, verticalColumn;
            LinkType linkType;
            Cocktail.Model.Data.DataSource dataSource;
            string databaseName;
            // We'll play fast and loose here, so that we support mapped direct column values,
            // and do not have to worry about two sets of column values. This should be more intuitive
            // also, since quite often the horizontal amount is on another text column, and the vertical amount
            // is the other text column.

            // The LinkType in position 0 tells us what we should strictly follow, and let's initialize some nice stuff first.
            linkValue = values[0];
            // NOTE: we don't want an assertive cast here, because under certain circumstances WPF sets the value to DependencyUnsetValue.
            if (linkValue is LinkType) {
                linkType = (LinkType)linkValue;
                horizontalFallback = values[1];
                horizontalColumn = values[2] as string;
                verticalFallback = values[5];
                verticalColumn = values[6] as string;
                // Lastly, just enough information about the databse and the criteria for lookup....
                dataSource = values[8] as Cocktail.Model.Data.DataSource;
                databaseName = values[9] as string;
                // Position 10 is optional, so a shorter array looks up with a null criteria.
                var criteria = values.Length > 10 ? values[10] as string : null;
                // The fall-thru values are kept whenever there is no data source, no column, no
                // matching map or an empty lookup result.
                var horizontalSource = horizontalFallback;
                var verticalSource = verticalFallback;

                // Both the data source and the database name are needed before any column lookup.
                // Without either, the fall-thru values are used as given.
                if ((dataSource != null) && (databaseName != null)) {

                    // Mapped uses the first ValueMap whose ColumnValue equals the looked-up text
                    // exactly and case-sensitively. If none matches, the fall-thru stays.
                    if ((linkType == LinkType.Mapped) && (!string.IsNullOrEmpty(horizontalColumn))) {
                        var maps = values[3] as IEnumerable<ValueMap>;
                        if (maps != null) {
                            var columnValue = dataSource.LookupColumnValue(horizontalColumn, databaseName, criteria, true) as string;
                            if (columnValue != null) {
                                var map = maps.FirstOrDefault(_ => _.ColumnValue == columnValue);
                                if (map != null) {
                                    horizontalSource = map.Value;
                                }
                            }
                        }
                    }
                    else if ((linkType == LinkType.Direct) && (!string.IsNullOrEmpty(horizontalColumn))) {
                        // Direct uses the looked-up text itself as the amount. An empty cell keeps
                        // the fall-thru.
                        var columnValue = (dataSource.LookupColumnValue(horizontalColumn, databaseName, criteria, true)) as string;
                        if ((columnValue != null) && (!string.IsNullOrEmpty(columnValue))) {
                            horizontalSource = columnValue;
                        }
                    }
                }

                var x = (double)ChangeType(horizontalSource, typeof(double));
                if ((dataSource != null) && (databaseName != null)) {

                    // This mirrors the horizontal branch, reading the column from position 6 and
                    // the maps from position 7.
                    if ((linkType == LinkType.Mapped) && (!string.IsNullOrEmpty(verticalColumn))) {
                        var maps = values[7] as IEnumerable<ValueMap>;
                        if (maps != null) {
                            var columnValue = dataSource.LookupColumnValue(verticalColumn, databaseName, criteria, true) as string;
                            if (columnValue != null) {
                                var map = maps.FirstOrDefault(_ => _.ColumnValue == columnValue);
                                if (map != null) {
                                    verticalSource = map.Value;
                                }
                            }
                        }
                    }
                    else if ((linkType == LinkType.Direct) && (!string.IsNullOrEmpty(verticalColumn))) {
                        var columnValue = (dataSource.LookupColumnValue(verticalColumn, databaseName, criteria, true)) as string;
                        if ((columnValue != null) && (!string.IsNullOrEmpty(columnValue))) {
                            verticalSource = columnValue;
                        }
                    }
                }
                var y = (double)ChangeType(verticalSource, typeof(double));
                // Opposite sides get opposite signs, so each pair sums to zero. For example, x=4
                // and y=2 give Thickness(4, 2, -4, -2), which shifts the content without changing
                // its overall size.
                return new Thickness(x, y, -x, -y);
            }
            // Any position 0 value that is not a LinkType, including an unset binding, yields
            // UnsetValue so WPF uses its own fallback.
            return DependencyProperty.UnsetValue;
        }
        #pragma warning restore 1591
    }
}
