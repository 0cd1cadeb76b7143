/*
 * WPF value converters that turn bound model and view-model values into display text, brushes,
 * visibility, thickness, scale factors and SVG images. Two groups appear: plain
 * IValueConverter/IMultiValueConverter classes, and subclasses of DataLinkToValueConveter that
 * only override ConvertToType. Several converters read shared state from the Globals singleton:
 * the font list built at startup, the font table, the project root path and the log. Failed or
 * unusable input usually ends in DependencyProperty.UnsetValue so the binding falls back to its
 * own default, though some converters return null, an empty string or a fixed value instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using Velmetix;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Shapes;
using Velmetix.Core;
using Cocktail.Utility;
using Cocktail.ViewModel.LayoutEditor;
using System.Runtime.CompilerServices;
using System.Net.Http;
using SharpVectors.Renderers.Wpf;
using SharpVectors.Converters;
using Google.Apis.Sheets.v4;

using Cocktail.Utility.Licensing;
using Cocktail.Model.Data;
using Cocktail.ViewModel;
using Cocktail.Model;
#nullable enable

namespace Cocktail
{
    /// <summary>
    /// Picks a label from two bindings: a non-empty name in values[0] wins; otherwise any string in
    /// values[1] is returned, even an empty one; if neither applies, the result is an empty string.
    /// </summary>
    public class DataSourceItemDisplayNameConverter(): IMultiValueConverter
    {

        object IMultiValueConverter.Convert(object[] values, System.Type? targetType, object? parameter, CultureInfo? culture)
        {
            // First see if the Name specified is populated and return if so
            if (values[0] is string name && name != string.Empty)
            {
                return name;
            }

            // Failing that see if the Source is specified and return that
            if (values[1] is string source)
            {
                return source;
            }

            return string.Empty;
        }

        object[] IMultiValueConverter.ConvertBack(object value, System.Type[]? targetTypes, object? parameter, CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Uses values[0] only as a null test: when it is not null the result is values[1], otherwise
    /// values[2]. Fewer than three values throws an index exception.
    /// </summary>
    public class DefaultIfNullConverter() : IMultiValueConverter
    {
        public object? Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            return values[0] != null
                    ? values[1] : values[2];

        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class DoubleDataLinkToThicknessConverter: DataLinkToValueConveter
    {
        #region Constructors (1) 

        public DoubleDataLinkToThicknessConverter()
        {
        }

        #endregion Constructors 

        #region Methods (1) 

        /// <summary>
        /// Any value that is not a double, including null, becomes a uniform Thickness of 0 on all
        /// four sides.
        /// </summary>
        protected override object? ConvertToType(object value, Type targetType)
        {
            return new Thickness((value as double?) ?? 0);
        }

        #endregion Methods 
    }

    public class DoubleToThicknessConverter : IValueConverter
    {
        #region Constructors (1) 

        public DoubleToThicknessConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null and UnsetValue both pass UnsetValue on, so the target keeps its default rather
            // than getting a zero thickness.
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            // The double becomes the same width on all four sides; 0 is used as the fallback.
            var thickness = BindingValue.DoubleOr(value, 0);

            return new Thickness(thickness);
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods 
    }

    public class ErrorListToStringConverter(): IMultiValueConverter
    {
        object IMultiValueConverter.Convert(object[] values, System.Type? targetType, object? parameter, CultureInfo? culture)
        {
            // Only a non-empty dictionary of key to message collection produces text; any other
            // value, or an empty dictionary, yields an empty string.
            if (values[0] is Dictionary<string, ICollection<string>> list && list.Count > 0)
            {
                string errorText = $"An error occured while processing the data source.{Environment.NewLine}";

                foreach (KeyValuePair<string, ICollection<string>> e in list)
                {
                    if (e.Value != null)
                    {
                        // Only the first message of each key is shown, as "Key: message". A key
                        // whose collection is empty still gets a line, with nothing after the
                        // colon.
                        errorText +=
                            e.Key + ": " + e.Value.FirstOrDefault() + Environment.NewLine;
                    }
                }

                // Drops the final character of the built text. With no usable entries, that
                // character comes from the header line.
                errorText = errorText.Remove(errorText.Length - 1);
                return errorText;
            }

            return string.Empty;
        }

        object[] IMultiValueConverter.ConvertBack(object value, System.Type[]? targetTypes, object? parameter, CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }

    public class FileNameDataLinkToSvgSourceConverter : DataLinkToValueConveter
    {
        #region Constructors (1) 

        public FileNameDataLinkToSvgSourceConverter()
        {
        }

        #endregion Constructors 

        #region Methods (1) 

        /// <summary>
        /// Accepts either a FilePath, using its FullPath, or a string. A relative string is
        /// resolved against the project folder.
        /// </summary>
        protected override object? ConvertToType(object value, Type targetType)
        {
            string? filePath = null;
            if (value is FilePath p)
            {
                filePath = p.FullPath;
            }
            else if (value is string path)
            {
                if(System.IO.Path.IsPathRooted(path))
                {
                    filePath = path;
                }
                else
                {
                    // RootPath always ends with a backslash, so plain concatenation works: a root
                    // of "...\proj\" plus "icons\a.svg" gives "...\proj\icons\a.svg".
                    filePath = Globals.Instance.RootPath + path;
                }
            }

            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                try
                {
                    // Text is kept as text rather than converted to geometry.
                    var reader = new FileSvgReader(new WpfDrawingSettings() { IncludeRuntime = true, TextAsGeometry = false }, false);
                    var drawing = reader.Read(filePath);

                    if(drawing != null)
                    {
                        return new DrawingImage(drawing);
                    }
                }
                catch(Exception ex)
                {
                    // Read failures are logged and swallowed, so a bad file gives a null image
                    // instead of an exception in the binding.
                    Globals.Instance.Log.Error("The file \"" + filePath + "\" is not supported by Cocktail.", ex);
                }
            }

            // Returns null, not UnsetValue, when there is no path, the file does not exist,
            // reading fails or nothing is drawn.
            return null;
        }

        #endregion Methods 
    }

    public class FilenameToSvgSourceConverter : IValueConverter
    {
        #region Constructors (1) 

        public FilenameToSvgSourceConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        /// <summary>
        /// Unlike the data-link version, only an existing path string is accepted and relative
        /// paths are not resolved against the project root.
        /// </summary>
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if(value is string path && File.Exists(path))
            {
                try
                {
                    var reader = new FileSvgReader(new WpfDrawingSettings() { IncludeRuntime = true, TextAsGeometry = false }, false);
                    var drawing = reader.Read(path);

                    if (drawing != null)
                    {
                        return new DrawingImage(drawing);
                    }
                }
                catch (Exception ex)
                {
                    Globals.Instance.Log.Error("The file \"" + path + "\" is not supported by Cocktail.", ex);
                }
      
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // ConvertBack never writes a value back to the source.
            return DependencyProperty.UnsetValue;
        }

        #endregion Methods 
    }

    public class FlipDataLinkToScaleConverter : DataLinkToValueConveter
    {
        public FlipDataLinkToScaleConverter()
        {
        }

        /// <summary>
        /// Only a boolean true flips. Null or any other type counts as no flip.
        /// </summary>
        protected override object? ConvertToType(object value, Type targetType)
        {
            bool flip = false;

            if (value is bool)
            {
                flip = (bool)value;
            }

            // The result is meant as a ScaleTransform factor: -1.0 mirrors the element and 1.0
            // leaves it unchanged.
            return flip == true ? -1.0 : 1.0;
        }
    }

    public class FlipToScaleConverter : IValueConverter
    {
        #region Constructors (1) 

        public FlipToScaleConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            bool flip = false;

            if (value is bool)
            {
                flip = (bool)value;
            }

            return flip == true ? -1.0 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Methods 
    }

    public class FontFamilyConverter : IValueConverter
    {
        public FontFamilyConverter()
        {
        }

        /// <summary>
        /// Keeps the bound family only if it is a key in Globals.FontsList, whatever its flag. Any
        /// other value falls back to the first family in that dictionary.
        /// </summary>
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is FontFamily fontFamily && Globals.Instance.FontsList.ContainsKey(fontFamily))
            {
                return fontFamily;
            }

            // When FontsList is empty, FirstOrDefault yields a default pair, so the result is
            // null.
            return Globals.Instance.FontsList.FirstOrDefault().Key;
        }

        /// <summary>
        /// Applies the same check and fallback on the way back, so the source never receives a
        /// family that is missing from the list.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is FontFamily fontFamily && Globals.Instance.FontsList.ContainsKey(fontFamily))
            {
                return fontFamily;
            }

            return Globals.Instance.FontsList.FirstOrDefault().Key;
        }
    }

    public class FontFamilyToStringConverter : IValueConverter
    {
        #region Constructors (1) 

        public FontFamilyToStringConverter()
        {
        }

        #endregion Constructors 

        #region Methods (5) 

        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Returns the family's Source name only when ActuallyIsType accepts it; otherwise the
            // binding gets UnsetValue.
            if (value is FontFamily f && ActuallyIsType(f))
            {
                return f.Source;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the flag stored in FontsList. The Globals constructor sets that flag to false
        /// for symbol fonts and for fonts whose glyph typeface could not be read. A family that is
        /// not listed, or a missing list, counts as usable.
        /// </summary>
        private static bool ActuallyIsType(FontFamily f)
        {
            if (Globals.Instance?.FontsList != null && Globals.Instance.FontsList.TryGetValue(f, out bool w))
            {
                return w;
            }
                
            return true;
        }

        #endregion Methods 
    }

    /// <summary>
    /// Used to color the FontStretch item in the DataSourceMappingWindow.FontStretchView.
    /// If the font does not contain that face, the items is colored gray, otherwise it is black
    /// </summary>
    public class FontStretchColorConverter: IMultiValueConverter
    {
        #region Constructors (1)
        public FontStretchColorConverter() 
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        /// <summary>
        /// values[0] is the stretch name and values[1] the family. The family's ToString() is the
        /// key into the font table.
        /// </summary>
        public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            if(values[0] is string stretch)
            {
                if(values[1] is FontFamily ff)
                {
                    string ffName = ff.ToString();
                    if(Globals.Instance.FontTable.FontTypes.TryGetValue(ffName, out FontType? font))
                    {
                        // The result is black only when the stretch entry exists and is marked
                        // Available. Every other path, including an unknown family or non-string
                        // input, gives light gray.
                        if(font.FontStretchItems[stretch] is FontStretchItem item)
                        {
                            if(!item.Available)
                            {
                                return Brushes.LightGray;
                            }
                            else
                            {
                                return Brushes.Black;
                            }
                        }
                    }


                }
            }

            return Brushes.LightGray;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods 
    }

    public class GoogleDataSourceToVisibilityConverter : IValueConverter
    {
        #region Constructors (1) 

        public GoogleDataSourceToVisibilityConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if(value is Cocktail.ViewModel.DataSourceViewModel svm)
            {
                // Visible only for a data source view model whose Model is a
                // GoogleSheetsDataSource. Every other value, including null, collapses the
                // element.
                if(svm.Model is Model.Data.GoogleSheetsDataSource)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Methods 
    }

    public class IndexToVisibilityConverter : IMultiValueConverter
    {
        #region Constructors (1) 

        public IndexToVisibilityConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        /// <summary>
        /// values[0] is the selected index and values[1] the item count. Either one unset or not
        /// readable as an int gives UnsetValue.
        /// </summary>
        public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            if(values[0] == DependencyProperty.UnsetValue ||
                values[1] == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            if (!BindingValue.TryInt(values[0], out int selectedIndex)
                 || !BindingValue.TryInt(values[1], out int itemCount))
            {
                return DependencyProperty.UnsetValue;
            }

            // Visible while the index is inside the range. For example, index 2 with 3 items is
            // visible, but index 3 with 3 items is not.
            if (selectedIndex < itemCount)
            {
                return Visibility.Visible;
            }

            // An out-of-range index is Hidden, keeping its layout space, when the parameter parses
            // as true. Otherwise, including a missing or unparsable parameter, it is Collapsed.
            if (parameter != null && bool.TryParse(parameter.ToString(), out bool hide))
            {
                if (hide)
                {
                    return Visibility.Hidden;
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot set Font Height from this converter");
        }

        #endregion Methods 
    }

    public class IntToDoubleConverter : IValueConverter
    {
        #region Constructors (1) 

        public IntToDoubleConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        /// <summary>
        /// The forward direction reads the value as a double; the backward direction reads it as an
        /// int. Either failure returns UnsetValue, so nothing is written.
        /// </summary>
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (!BindingValue.TryDouble(value, out double d))
            {
                return DependencyProperty.UnsetValue;
            }
                
            return d;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if(!BindingValue.TryInt(value, out int d))
            {
                return DependencyProperty.UnsetValue;
            }

            return d;
        }

        #endregion Methods 
    }

    public class ItemNameDisplayConverter : IMultiValueConverter
    {
        #region Constructors (1) 

        public ItemNameDisplayConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        /// <summary>
        /// The label is the first non-empty string among values[0], values[1] and values[2], in
        /// that order.
        /// </summary>
        public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            string? rt = null;
            if(values[0] is string s && !string.IsNullOrEmpty(s))
            {
                rt = s;
            }
            else if(values[1] is string e && !string.IsNullOrEmpty(e))
            {
                rt = e;
            }
            else if(values[2] is string t && !string.IsNullOrEmpty(t))
            {
                rt = t;
            }

            // A non-empty values[3] is appended in parentheses. For example ("", "Width", "w",
            // "mm") gives "Width (mm)". With no label at all, the text is just " (mm)", because
            // concatenating a null string adds nothing.
            if(values[3] is string u && !string.IsNullOrEmpty(u))
            {
                rt = rt + " (" + u + ")";
            }

            if(!string.IsNullOrEmpty(rt))
            {
                return rt;
            }

            // UnsetValue only when no label and no suffix were found.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods 
    }

    public class LineSpacingToLineHeightConverter : IMultiValueConverter
    {
        #region Constructors (1) 

        public LineSpacingToLineHeightConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            LineStackingStrategy strategy = LineStackingStrategy.BlockLineHeight;
            // values[0] is the font height and values[1] the line spacing. values[2] is an
            // optional stacking strategy that defaults to BlockLineHeight.
            if(BindingValue.AnyMissing(values, 2) 
                || !BindingValue.TryDouble(values[0], out double fontHeight) 
                || !BindingValue.TryDouble(values[1], out double lineSpacing))
            {
                return DependencyProperty.UnsetValue;
            }

            if (values.Length > 2 && values[2] is LineStackingStrategy s)
            {
                strategy = s;
            }

            // With MaxHeight the result is height plus spacing, for example 12 + 4 = 16. A
            // negative or NaN height counts as 0. NaN needs its own test because NaN < 0 is false.
            if(strategy == LineStackingStrategy.MaxHeight)
            {
                if(fontHeight < 0 || double.IsNaN(fontHeight))
                {
                    fontHeight = 0;
                }

                return fontHeight + lineSpacing;
            }
            else
            {
                // Under any other strategy the spacing is ignored and only the height is returned,
                // for example 12. A negative or NaN height becomes 1.
                if (fontHeight < 0 || double.IsNaN(fontHeight))
                {
                    fontHeight = 1;
                }
                return fontHeight;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot set Font Height from this converter");
        }

        #endregion Methods 
    }

    [ValueConversion(typeof(LinkType), typeof(bool))]
    public class LinkTypeToBooleanConverter : IValueConverter
    {
        #region Constructors (1) 

        public LinkTypeToBooleanConverter()
        {
        }

        #endregion Constructors 

        #region Methods (2) 

        /// <summary>
        /// Used for radio-button groups: the bound LinkType is compared with the LinkType given as
        /// ConverterParameter. A parameter that is not a LinkType value, such as a plain string,
        /// gives UnsetValue.
        /// </summary>
        public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is LinkType)
            {
                LinkType val = (LinkType)value;
                if (parameter is LinkType)
                {
                    LinkType param = (LinkType)parameter;

                    return val == param; // setting the RadioButton isChecked 
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
                                    object? parameter, CultureInfo culture)
        {
            // Only a checked button writes back, and it writes its own parameter. Unchecking
            // returns UnsetValue, so the button that is being cleared does not overwrite the new
            // choice.
            if (value as bool? == true) // set the boolean to this value 
            {
                return parameter;
            }

            return DependencyProperty.UnsetValue;
        }

        #endregion Methods 
    }
}
