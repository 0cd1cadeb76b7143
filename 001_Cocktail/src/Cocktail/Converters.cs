/*
 * Value converters for WPF bindings that turn model values, data-linked cells and layout numbers
 * into margins, bitmaps, vertex lists, percentages and unit text. Three converters derive from
 * DataLinkToValueConveter: two override its ConvertToType hook, and the position converter
 * overrides its multi-value Convert and calls its TryConvertToType. Most converters return
 * DependencyProperty.UnsetValue when an input is missing or unreadable, so the target falls back
 * to its default instead of failing. Shared state is read from Globals.Instance: RootPath for
 * relative image paths, its logger, and the project's PixelsPerPoint when pixel text is written
 * back. Most ConvertBack methods throw, so those converters are one-way.
 */
#pragma warning disable CS8632, CS8601, CS8604, CS8602, CS8625, CS8600, CS8524
using Cocktail.Model;
using Cocktail.Model.Data;
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using QRCoder;
using Velmetix.Core;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Cocktail
{

   /// <summary>
   /// Passes any non-null value through unchanged and turns null into
   /// DependencyProperty.UnsetValue, so a null source makes the target use its fallback or default
   /// value rather than receiving null.
   /// </summary>
   public class NullToDependencyPropertyUnsetConverter : IValueConverter
   {
      public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
      {
         return value == null ? DependencyProperty.UnsetValue : value;
      }

      /// <summary>
      /// One-way converter: any attempt to write back throws.
      /// </summary>
      public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }

   /// <summary>
   /// Converts a spacing to margin thickness for paragrpah view.
   /// </summary>
   public class ParagraphSpacingToMarginConverter : IValueConverter
   {
      public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value == null)
            return DependencyProperty.UnsetValue;

         // The spacing becomes only the bottom margin; for example 12 gives Thickness(0, 0, 0,
         // 12). A value that BindingValue.DoubleOr cannot read uses the fallback 0.
         return new Thickness(0, 0, 0, BindingValue.DoubleOr(value, 0));
      }

      public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }

   /// <summary>
   /// Overrides the base converter's ConvertToType hook to turn a FilePath or a path string into a
   /// frozen BitmapImage, or into null when nothing can be loaded.
   /// </summary>
   public class PathDataLinkToBitmapConverter : DataLinkToValueConveter
   {
      protected override object? ConvertToType(object? value, Type targetType)
      {
         try
         {
            // Resolve the file path from either a managed media asset or a raw path string.
            string? imagePath = null;
            if (value is Model.FilePath filePath)
            {
               imagePath = filePath.FullPath;
            }
            else if (value is string pathString)
            {
               // A relative string is appended to RootPath by plain concatenation with no
               // separator inserted, so "img/a.png" only resolves correctly when RootPath already
               // ends in a separator.
               if (Path.IsPathRooted(pathString))
                  imagePath = pathString;
               else
                  imagePath = Globals.Instance.RootPath + pathString;
            }

            // A FilePath with an empty FullPath, an empty string, or a value of any other type
            // leaves imagePath empty and returns null without logging.
            if (!string.IsNullOrEmpty(imagePath))
            {
               if (File.Exists(imagePath))
               {
                  // Load the image fully and detach from the file so the viewer does not lock it at runtime.
                  var bitmap = new BitmapImage();
                  bitmap.BeginInit();
                  bitmap.UriSource = new Uri(imagePath, UriKind.Absolute);
                  bitmap.CacheOption = BitmapCacheOption.OnLoad;
                  bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.DelayCreation;
                  bitmap.EndInit();
                  // Freezing makes the bitmap read-only, so it can be shared and used from threads
                  // other than the one that created it.
                  if (bitmap.CanFreeze)
                     bitmap.Freeze();
                  return bitmap;
               }
               // A path that does not exist on disk is logged, and the method then falls through
               // to return null.
               Globals.Instance.Log.Error("Image path not found: " + imagePath + ".");
            }
         }
         catch (Exception e)
         {
            // Exceptions raised while building the absolute Uri or decoding the image end up here.
            // They are logged together with the original value and also give null.
            Globals.Instance.Log.Error("Image path illegal: " + value?.ToString() + ".", e);
         }
         return null;
      }
   }

   /// <summary>
   /// Converts a percentage of width(0-100) to pixels.
   /// </summary>
   public class PercentOfWidthConverter : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // Needs three values: two widths readable as ints and a percentage readable as a double.
         // If any value is missing or unreadable, the result is UnsetValue.
         if (BindingValue.AnyMissing(values, 3)
            || !BindingValue.TryInt(values[0], out var width1)
            || !BindingValue.TryInt(values[1], out var width2)
            || !BindingValue.TryDouble(values[2], out var percent))
            return DependencyProperty.UnsetValue;

         double size = System.Convert.ToDouble(width1);
         double baseSize = System.Convert.ToDouble(width2);
         // A non-positive size or base size gives 0 instead of a negative result or a division by
         // zero.
         if (size <= 0 || baseSize <= 0)
            return 0d;

         // The ratio of the two widths is scaled by the percentage; for example 200, 400 and 50
         // give 200 / 400 * 50 = 25.
         return size / baseSize * percent;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException("ConvertBack is not supported.");
      }
   }

   /// <summary>
   /// Converts a percentage setting to a XAML resource.
   /// </summary>
   public class PercentageConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The value must parse as a decimal in the current culture and is formatted there as a
         // whole-number percent, so 0.25 shows as "25%" or "25 %" depending on culture.
         return decimal.Parse(value.ToString()).ToString("P0");
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Trailing spaces and percent signs are stripped before parsing, so "25 %" returns 0.25.
         // Text that still fails to parse gives UnsetValue.
         if (decimal.TryParse(value.ToString().TrimEnd(' ', '%'), out decimal result))
            return result / 100;
         return DependencyProperty.UnsetValue;
      }
   }

   public class PixelToPointConverter : IMultiValueConverter
   {
      /// <summary>
      /// Divides values[0] by values[1] and returns invariant-culture text; for example 300 and 2
      /// give "150". A zero or unreadable divider gives UnsetValue.
      /// </summary>
      public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Convert a pixel coordinate back into points using the current page-to-pixels ratio.
         if (!BindingValue.TryDouble(values[0], out var source)
            || !BindingValue.TryDouble(values[1], out var divider)
            || divider == 0)
            return DependencyProperty.UnsetValue;
         return (source / divider).ToString(CultureInfo.InvariantCulture);
      }
      /// <summary>
      /// Only the first source receives a value; the second binding always gets Binding.DoNothing,
      /// so the divider is never written back.
      /// </summary>
      public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
         object[] result = new object[2];
         // Ignore placeholder text and invalid input instead of crashing, so a
         // half-typed value simply leaves the element unchanged on this pass.
         if (value is string s && !s.EndsWith("-") && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
         {
            // The factor falls back to 1 when the window view model or project is absent; for
            // example "150" with a factor of 2 writes "300".
            double factor = Globals.Instance?.MainWindowVM?.Project?.PixelsPerPoint ?? 1;
            result[0] = (parsed * factor).ToString(CultureInfo.InvariantCulture);
            result[1] = Binding.DoNothing;
         }
         else
         {
            result[0] = DependencyProperty.UnsetValue;
            result[1] = Binding.DoNothing;
         }
         return result;
      }
   }

   public class PixelToUnitConverter : IMultiValueConverter
   {
      public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // NaN is compared as current-culture text, which is the same text ConvertBack writes, so
         // the two directions stay consistent. Any other value passes through unchanged.
         if (values[0] is string text
            && text.Equals(double.NaN.ToString()))
            return "Fit";
         return values[0];
      }
      public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
      {
         // The second source always gets Binding.DoNothing, and any text other than "Fit" goes
         // back unchanged.
         object[] result = [value, Binding.DoNothing];
         if (value is string text && text == "Fit")
         {
            // "Fit" round-trips back to NaN so the element keeps meaning "fit the content".
            result[0] = double.NaN.ToString();
         }

         return result;
      }
   }

   /// <summary>
   /// Converts polygon data to points.
   /// </summary>
   public class PolygonDataToPointsConverter : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // Inputs are the vertex count, width and height; all three must be present and readable.
         if (BindingValue.AnyMissing(values, 3)
            || !BindingValue.TryInt(values[0], out var pointCount)
            || !BindingValue.TryDouble(values[1], out var width)
            || !BindingValue.TryDouble(values[2], out var height))
            return DependencyProperty.UnsetValue;

         double halfWidth = width / 2;
         double halfHeight = height / 2;
         // Vertices lie on the ellipse inscribed in the width by height box, evenly spaced by 360
         // / pointCount degrees.
         var result = new PointCollection(pointCount);

         double step = 360d / pointCount;
         double angle = 270; // Start at the top vertex.

         for (double i = 0; i < pointCount; i++)
         {
            // The int casts truncate offsets toward zero before the centre is added. For example,
            // 4 points on a 100 by 100 box give (50,0), (100,50), (50,100) and (0,50).
            int x = (int)(halfWidth * Math.Cos((Math.PI / 180) * angle));
            int y = (int)(halfHeight * Math.Sin((Math.PI / 180) * angle));
            Point outer = new Point(x + halfWidth, y + halfHeight);
            result.Add(outer);

            // Wrapping modulo 360 keeps the angle within [0, 360).
            angle = (angle + step) % 360;
         }
         return result;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException("ConvertBack is not supported.");
      }
   }

   public class PositionDataLinkToMarginConverter : DataLinkToValueConveter
   {
      /// <summary>
      /// Expects at least eleven values: X link type, value, column and map at 0 to 3; the same for
      /// Y at 4 to 7; then data source, sheet name and data row at 8 to 10.
      /// </summary>
      public override object? Convert(object?[] value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value[0] is LinkType linkType)
         {
            object? xValue = value[1];
            string? xColumn = value[2] as string;
            // A missing Y link type counts as None, so only the stored Y value is used for Y.
            LinkType yLinkType = value[4] is LinkType yType ? yType : LinkType.None;
            object? yValue = value[5];
            string? yColumn = value[6] as string;
            DataSource? dataSource = value[8] as DataSource;
            string? sheetName = value[9] as string;
            string? dataRow = value[10] as string;

            // Data links apply only when both a data source and a sheet name are bound; otherwise
            // the stored values are used as they are.
            if (dataSource != null
               && sheetName != null)
            {  //The element is linked by a data column.
               if (linkType == LinkType.Mapped
                  && !string.IsNullOrEmpty(xColumn)
                  && value[3] is IEnumerable<ValueMap> xMap)
               {  //Value mapped from a data column. The text is the mapper key.
                  // The cell text is the key. The first map whose ColumnValue matches it exactly
                  // supplies the value; a non-string cell or no match keeps the stored X value.
                  if (dataSource.GetCell(xColumn, sheetName, dataRow, true) is string key)
                  {
                     var map = xMap.FirstOrDefault(x => x.ColumnValue == key);
                     if (map != null)
                        xValue = map.Value;
                  }
               }
               else if (linkType == LinkType.Direct
                  && !string.IsNullOrEmpty(xColumn)
                  && dataSource.GetCell(xColumn, sheetName, dataRow, true) is string xCell
                  && !string.IsNullOrEmpty(xCell))
               {  //Value read directly from a data column.
                  xValue = xCell;
               }
            }
            // The base TryConvertToType turns the chosen value into a double; if that fails, a
            // warning is logged and 0 is used.
            double xMargin = TryConvertToType(xValue, typeof(double), out var xResult)
               ? BindingValue.DoubleOr(xResult, 0)
               : LogUnparsableOffset("X offset", xColumn, sheetName, xValue);

            if (dataSource != null
               && sheetName != null)
            {  //The element is linked by a data column.
               if (yLinkType == LinkType.Mapped
                  && !string.IsNullOrEmpty(yColumn)
                  && value[7] is IEnumerable<ValueMap> yMap)
               {  //Value mapped from a data column.
                  if (dataSource.GetCell(yColumn, sheetName, dataRow, true) is string key)
                  {
                     var map = yMap.FirstOrDefault(x => x.ColumnValue == key);
                     if (map != null)
                        yValue = map.Value;
                  }
               }
               else if (yLinkType == LinkType.Direct
                  && !string.IsNullOrEmpty(yColumn)
                  && dataSource.GetCell(yColumn, sheetName, dataRow, true) is string yCell
                  && !string.IsNullOrEmpty(yCell))
               {  //Value read directly from a data column.
                  yValue = yCell;
               }
            }
            double yMargin = TryConvertToType(yValue, typeof(double), out var yResult)
               ? BindingValue.DoubleOr(yResult, 0)
               : LogUnparsableOffset("Y offset", yColumn, sheetName, yValue);

            // Right and bottom mirror left and top, so x = 10 and y = 5 give (10, 5, -10, -5). The
            // element moves by the offset while each axis's margins cancel out.
            return new Thickness(xMargin, yMargin, -xMargin, -yMargin);
         }

         return DependencyProperty.UnsetValue;
      }

      /// <summary>
      /// Logs a linked offset that could not be read as a number, so a failed
      /// data link is not silently treated as zero.
      /// </summary>
      private static double LogUnparsableOffset(string what, string? column, string? sheetName, object? value)
      {
         // When Log.Current is null nothing is logged, but 0 is still returned.
         Log.Current?.Warning(what + " on sheet '" + (sheetName ?? "(none)") + "' from column '" + (column ?? "(none)")
            + "' is not a number: '" + value?.ToString() + "'. Using 0.");
         return 0;
      }
   }

   public class PositionToMarginConverter : IMultiValueConverter
   {
      public object Convert(object?[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // Both values must already be boxed doubles; ints or strings give UnsetValue.
         if (values[0] is double x
            && values[1] is double y)
            return new Thickness(x, y, 0, 0);
         return DependencyProperty.UnsetValue;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException("ConvertBack is not supported.");
      }
   }
}
