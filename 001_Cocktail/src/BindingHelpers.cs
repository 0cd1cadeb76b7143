using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;
using Cocktail.Model;
using Cocktail.Model.Data;

namespace Cocktail;

/// <summary>
/// Helpers for reading values delivered by bindings.
/// </summary>
internal static class BindingValue
{
	/// <summary>
	/// True when the value is null or the binding framework's <see cref="DependencyProperty.UnsetValue"/>.
	/// </summary>
	public static bool IsMissing(object? value) => value is null || value == DependencyProperty.UnsetValue;

	/// <summary>
	/// True when fewer than <paramref name="expected"/> values are present, or any is missing.
	/// </summary>
	public static bool AnyMissing(object?[]? values, int expected)
	{
		// Values beyond expected are ignored. An expected count of zero reports missing only for a
		// null array.
		if (values is null || values.Length < expected)
			return true;

		for (var i = 0; i < expected; i++)
		{
			if (IsMissing(values[i]))
				return true;
		}

		return false;
	}

	public static bool TryDouble(object? value, out double result)
	{
		result = 0;
		if (IsMissing(value))
			return false;

		switch (value)
		{
			case double d:
				result = d;
				return true;
			case float f:
				result = f;
				return true;
			case int i:
				result = i;
				return true;
			case long l:
				result = l;
				return true;
			case decimal m:
				result = (double)m;
				return true;
			// Parsing uses the invariant culture without thousands separators, so "1.5" succeeds
			// but "1,5" fails. Numeric types not listed, such as short or byte, also fail.
			case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed):
				result = parsed;
				return true;
			default:
				return false;
		}
	}

	public static bool TryInt(object? value, out int result)
	{
		result = 0;
		// NaN fails both comparisons and is rejected. The cast truncates toward zero, so 3.9
		// becomes 3 and -3.9 becomes -3.
		if (TryDouble(value, out var d) && d >= int.MinValue && d <= int.MaxValue)
		{
			result = (int)d;
			return true;
		}

		return false;
	}

	public static bool TryBool(object? value, out bool result)
	{
		result = false;
		if (IsMissing(value))
			return false;

		switch (value)
		{
			case bool b:
				result = b;
				return true;
			// bool.TryParse accepts only "true" or "false" in any letter case; "1" or "yes" fail.
			case string s when bool.TryParse(s, out var parsed):
				result = parsed;
				return true;
			default:
				return false;
		}
	}

	public static double DoubleOr(object? value, double fallback) => TryDouble(value, out var result) ? result : fallback;
	/// <summary>
	/// Out-of-range or non-numeric values give the fallback, never a clamped value.
	/// </summary>
	public static int IntOr(object? value, int fallback) => TryInt(value, out var result) ? result : fallback;
	public static bool BoolOr(object? value, bool fallback) => TryBool(value, out var result) ? result : fallback;
}

public class BitmapSourceConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is not null)
		{
			var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
			try
			{
				var uri = value.ToString()!;
				bitmapImage.BeginInit();
				// OnLoad reads the whole image during EndInit so the file is not held open
				// afterwards. IgnoreImageCache makes a changed file at the same URI load again
				// instead of being served from the cache.
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
				// Relative or malformed paths throw here and yield UnsetValue, letting the binding
				// use its fallback.
				bitmapImage.UriSource = new Uri(uri, UriKind.Absolute);
				bitmapImage.EndInit();
			}
			catch
			{
				return DependencyProperty.UnsetValue;
			}
			return bitmapImage;
		}

		// A null input gives a null image rather than the fallback.
		return null!;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class BoolDataLinkToVisibilityConverter : DataLinkToValueConveter
{
	public override object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value[0] is LinkType linkType)
		{
			var retValue = value[1];

			string? linkedColumn = value[2] as string;
			string? currentLanguage = value[6] as string;

			// A layer's enabled override takes precedence over any link configured on this property.
			if (value[8] is Cocktail.ViewModel.LayerViewModel layer && layer.IsEnabledOverridden)
				return layer.IsEnabledOverrideValue ? Visibility.Visible : Visibility.Collapsed;

			if (value[4] is Model.Data.DataSource ds && value[5] is string itemId)
			{
				if (linkType == LinkType.Mapped && !string.IsNullOrEmpty(linkedColumn))
				{
					if (value[3] is IEnumerable<Model.ValueMap> vm)
					{
						var cellValue = ds.GetCell(linkedColumn, itemId, currentLanguage, true) as string;
						if (cellValue is not null)
						{
							var map = vm.FirstOrDefault(x => x.ColumnValue == cellValue);
							if (map is not null)
								retValue = map.Value;
						}
					}
				}
				else if (linkType == LinkType.Direct && !string.IsNullOrEmpty(linkedColumn))
				{
					var cellValue = ds.GetCell(linkedColumn, itemId, currentLanguage, true) as string;
					// Only a cell text of "true" or "false" changes visibility. A mapped value
					// that is not a bool ends up collapsed through ConvertToType.
					if (cellValue is not null && bool.TryParse(cellValue, out var parsed))
						retValue = parsed;
					// Otherwise leave retValue unchanged so the property reverts to its design value.
				}
			}

			return ConvertToType(retValue, targetType);
		}

		return DependencyProperty.UnsetValue;
	}

	protected override object ConvertToType(object value, Type targetType)
	{
		// If we don't get a bool back, we just default to collapsed.
		if (value is bool b)
			return b ? Visibility.Visible : Visibility.Collapsed;

		return Visibility.Collapsed;
	}
}

public class BoolToDataSourcePreviewColumnWidthConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Compares the string forms, so a bool value matches a parameter of "True" or "False". A
		// match fills the remaining space; otherwise the column shrinks to its content.
		if (value != null && value.ToString() == parameter.ToString())
			return new GridLength(1, GridUnitType.Star);
		return new GridLength(0, GridUnitType.Auto);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}

public class BooleanToHiddenConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
	{
		// Default to TRUE (visible) - So only treat the value as a failure when we positively know it's not true
		var isVisible = BindingValue.BoolOr(value, true);
		if (!isVisible)
		{
			// Optional override via ConverterParameter ("true" = hide instead of collapse)
			if (parameter != null && bool.TryParse(parameter.ToString(), out var hide) && hide)
				return Visibility.Hidden;

			// Default behavior = collapse
			return Visibility.Collapsed;
		}

		return Visibility.Visible;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}

public class BrushDataLinkToValueConveter : DataLinkToValueConveter
{
	public override object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value[0] is LinkType linkType)
		{
			var retValue = value[1];

			string? linkedColumn = value[2] as string;
			Model.Data.DataSource? ds = value[4] as Model.Data.DataSource;
			string? itemId = value[5] as string;
			string? currentLanguage = value[6] as string;

			// Unlinked, or no data source and item (the layout editor): the layer's own brush, soft proofed.
			if ((linkType == LinkType.None || ds is null || itemId is null) && value[9] is System.Windows.Media.Brush layerBrush)
				return layerBrush;

			if (ds is not null && itemId is not null)
			{
				if (linkType == LinkType.Mapped && !string.IsNullOrEmpty(linkedColumn))
				{
					// Indexed: first match wins
					if (value[3] is IEnumerable<Model.ValueMap> vm)
					{
						var cellValue = ds.GetCell(linkedColumn, itemId, currentLanguage, true) as string;
						if (cellValue is not null)
						{
							var map = vm.FirstOrDefault(x => x.ColumnValue == cellValue);
							if (map is not null)
								retValue = map.Value;
						}
					}
				}
				else if (linkType == LinkType.Direct && !string.IsNullOrEmpty(linkedColumn))
				{
					var cellValue = ds.GetCell(linkedColumn, itemId, currentLanguage, true) as string;
					if (cellValue is not null && !string.IsNullOrEmpty(cellValue))
					{
						// The cell value is applied to a copy of the configured brush, depending on the brush type.
						if (value[1] is Model.BrushModel.BrushHolder holder)
						{
							// The configured holder is copied so that applying a cell value never
							// changes the design brush shared by other items.
							var converted = holder.Copy();
							switch (holder.BrushType)
							{
								case Model.BrushModel.BrushType.SolidColor:
									if (converted.CurrentBrushModel is Model.BrushModel.SolidColor solidColor)
									{
										try
										{
											// ColorConverter accepts named colours as well as hex
											// forms; anything else throws and leaves retValue as
											// the design brush.
											solidColor.Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(cellValue);
											solidColor.OnPropertyChanged(nameof(Model.BrushModel.SolidColor.Color));
											retValue = converted;
										}
										catch
										{
											Globals.Instance.Log.Error($"Bound data source value '{cellValue}' is not a valid hex color for [{linkedColumn}] on item '{itemId}'.");
										}
									}
									break;
								case Model.BrushModel.BrushType.LinearGradient:
									Globals.Instance.Log.Error($"Mapping to sub-fields of a LinearGradient (e.g. [{linkedColumn}]) is not supported yet.");
									break;
								case Model.BrushModel.BrushType.RadialGradient:
									Globals.Instance.Log.Error($"Mapping to sub-fields of a RadialGradient (e.g. [{linkedColumn}]) is not supported yet.");
									break;
								case Model.BrushModel.BrushType.Image:
									if (converted.CurrentBrushModel is Model.BrushModel.Image image)
									{
										try
										{
											image.FileName = new Model.FilePath() { RelativePath = cellValue };
											image.OnPropertyChanged(nameof(Model.BrushModel.Image.FileName));
											retValue = converted;
										}
										catch
										{
											Globals.Instance.Log.Error($"Bound data source value '{cellValue}' is not a valid image path for [{linkedColumn}] on item '{itemId}'.");
										}
									}
									break;
								case Model.BrushModel.BrushType.SVG:
									if (converted.CurrentBrushModel is Model.BrushModel.SvgDrawing svgDrawing)
									{
										try
										{
											svgDrawing.FileName = new Model.FilePath() { RelativePath = cellValue };
											svgDrawing.OnPropertyChanged(nameof(Model.BrushModel.SvgDrawing.FileName));
											retValue = converted;
										}
										catch
										{
											Globals.Instance.Log.Error($"Bound data source value '{cellValue}' is not a valid svg path for [{linkedColumn}] on item '{itemId}'.");
										}
									}
									break;
								case Model.BrushModel.BrushType.Visual:
									Globals.Instance.Log.Error($"Mapping to sub-fields of a Visual (e.g. [{linkedColumn}]) is not supported - a layer's visual is itself a brush, not an individual value.");
									break;
							}
						}
					}
				}
			}

			// Visual brushes are rendered from the referenced layer of the layout.
			if (retValue is Model.BrushModel.BrushHolder brushHolder && brushHolder.BrushType == Model.BrushModel.BrushType.Visual &&
				brushHolder.CurrentBrushModel is Model.BrushModel.Visual visual)
			{
				var valueLayer = value[8] as Cocktail.ViewModel.LayerViewModel;
				var parentLayout = valueLayer?.ParentLayout ?? value[7] as Cocktail.ViewModel.LayoutViewModel;

				if (parentLayout is not null)
				{
					// A fresh layout view model is built for each conversion, so forcing the
					// referenced layer visible below only affects this preview copy, never the
					// layer shown in the editor.
					var previewLayout = new Cocktail.ViewModel.LayoutViewModel(parentLayout.Model, null);
					var previewLayer = previewLayout.GetLayerById(visual.LayerId);

					if (previewLayer is null)
					{
						// Guard - invalid config
						var entityType = valueLayer?.ParentLayout?.Model?.Name ?? "unknown";
						Globals.Instance.Log.Error($"The visual brush of layer '{valueLayer?.Model?.Name ?? "unknown"}' references the layer with id '{visual.LayerId}', but this layer does not exist in layout '{entityType}' (while resolving brush in layout '{parentLayout.Model?.Name ?? "unknown"}').");

						// The preview layout is released before returning on this error path,
						// because no brush will hold on to it.
						previewLayout.Release();

						return CreateTransparentFallbackBrush(targetType);
					}

					// Always show the referenced layer
					previewLayer.IsEnabledOverrideValue = true;
					previewLayer.IsEnabledOverridden = true;

					var previewControl = new Cocktail.View.PreviewControl
					{
						AutoSetLayout = false,
						DataSource = ds,
						ItemId = itemId,
						CurrentLanguage = currentLanguage,
						Margin = new Thickness(0), // No margins allowed
					};
					previewControl.SetLayer(previewLayer);

					VisualBrush brush = new VisualBrush(previewControl)
					{
						Stretch = visual.Stretch,
						TileMode = visual.TileMode
					};

					// A tiled brush, or one with no stretch, needs an absolute viewport matching
					// the layer's size. Line layers and unknown layer types use the whole layout
					// size, and shapes with empty bounds fall back to it as well.
					if (brush.TileMode != TileMode.None || brush.Stretch == Stretch.None)
					{
						var width = 0.0d;
						var height = 0.0d;

						if (previewLayer is Cocktail.ViewModel.LayoutEditor.LineLayerViewModel)
						{
							width = previewLayout.Model.Width;
							height = previewLayout.Model.Height;
						}
						else if (previewLayer.Model is Model.Layers.BaseRectangleLayer rectangleLayer)
						{
							width = rectangleLayer.Width;
							height = rectangleLayer.Height;
						}
						else if (previewLayer.Model is Model.Layers.ShapeLayer shapeLayer)
						{
							var bounds = LayerOperations.GetShapeBounds(shapeLayer);
							width = bounds.IsEmpty ? previewLayout.Model.Width : bounds.Width;
							height = bounds.IsEmpty ? previewLayout.Model.Height : bounds.Height;
						}
						else
						{
							width = previewLayout.Model.Width;
							height = previewLayout.Model.Height;
						}

						brush.ViewportUnits = BrushMappingMode.Absolute;
						brush.Viewport = new Rect(0, 0, width, height);
					}

					return brush;
				}
			}

			return ConvertToType(retValue, targetType);
		}

		return DependencyProperty.UnsetValue;
	}

	private static object CreateTransparentFallbackBrush(Type targetType)
	{
		return typeof(System.Windows.Media.Brush).IsAssignableFrom(targetType) ? System.Windows.Media.Brushes.Transparent : DependencyProperty.UnsetValue;
	}

	public override object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}

public class ColumnNameToColumnConveter : IMultiValueConverter
{
	public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value[0] is string columnName)
		{
			if (value[1] is IEnumerable<Model.Data.DataSourceColumn> columns)
				return columns.FirstOrDefault(x => x.Header == columnName);
		}

		return DependencyProperty.UnsetValue;
	}

	public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
	{
		var valueArray = new object[2];

		if (value is Model.Data.DataSourceColumn)
		{
			valueArray[0] = ((Model.Data.DataSourceColumn)value).Header;
			// DoNothing leaves the column list unchanged; only the header name is written back to
			// the first binding.
			valueArray[1] = Binding.DoNothing;
		}
		else
		{
			valueArray[0] = DependencyProperty.UnsetValue;
			valueArray[1] = Binding.DoNothing;
		}

		return valueArray;
	}
}

[MarkupExtensionReturnType(typeof(object))]
public class DataLinkBinding : MarkupExtension
{
	public DataLinkBinding()
	{
	}

	public DataLinkBinding(string property)
	{
		Property = property;
	}

	public string Property { get; set; } = null!;
	public System.Windows.Data.IMultiValueConverter? Converter { get; set; } = null;
	private static readonly DataLinkToValueConveter _DefaultConverter = new DataLinkToValueConveter();
	public object? FallbackValue { get; set; }

	public override object? ProvideValue(IServiceProvider serviceProvider)
	{
		DependencyObject? targetObject;
		// The DependencyObject from which the expression is called comes in this case from the IRootObjectProvider.
		targetObject = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)!.RootObject as DependencyObject;

		// In the property browser in VS it is zero otherwise a real object.
		if (targetObject is not null)
		{
			if (serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget provideValueTarget)
			{
				// MultiBinding is used so that changes of the value can be queried both in the DataSource and in the ValueBinding as soon as possible.
				MultiBinding multiBinding = new()
				{
					Converter = Converter is not null ? Converter : _DefaultConverter
				};
				// MultiBinding already has its own default fallback; it is replaced only when a
				// fallback is given, so an unset property never turns null into the fallback.
				if (FallbackValue is not null)
				{
					multiBinding.FallbackValue = FallbackValue;
				}
				// Mode and UpdateSourceTrigger can hardly be set individually in XAML (you bind the DataSource with TwoWay and the ValueBinding only with Oneway)
				multiBinding.Mode = BindingMode.OneWay;
				multiBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
				multiBinding.ValidatesOnDataErrors = true;

				var bindings = new List<Tuple<bool, string>>();

				// The order of these bindings fixes the indices every converter reads: 0 link
				// type, 1 default value, 2 linked column, 3 value maps, 4 DataSource, 5 ItemId, 6
				// CurrentLanguage, 7 ParentLayout, 8 the data context itself. Inserting or
				// reordering an entry shifts all of them.
				bindings.Add(new Tuple<bool, string>(false, LayoutLinkValue.BindingValuePrefix + Property + LayoutLinkType.BindingTypeSuffix));
				bindings.Add(new Tuple<bool, string>(false, LayoutLinkValue.BindingValuePrefix + Property + LayoutLinkDefault.BindingDefaultSuffix));
				bindings.Add(new Tuple<bool, string>(false, LayoutLinkValue.BindingValuePrefix + Property + LayoutLinkFilter.BindingFilterSuffix));
				bindings.Add(new Tuple<bool, string>(false, LayoutLinkValue.BindingValuePrefix + Property + LayoutLinkMapped.BindingMappedSuffix));

				bindings.Add(new Tuple<bool, string>(true, "DataSource"));
				bindings.Add(new Tuple<bool, string>(true, "ItemId"));
				bindings.Add(new Tuple<bool, string>(true, "CurrentLanguage"));
				bindings.Add(new Tuple<bool, string>(true, "ParentLayout"));

				bindings.Add(new Tuple<bool, string>(false, "."));

				foreach (var tuple in bindings)
				{
					var binding = new Binding(tuple.Item2)
					{
						Mode = BindingMode.OneWay
					};

					// Entries flagged true read from the root object; the others resolve against
					// the target's data context.
					if (tuple.Item1)
						binding.Source = targetObject;

					multiBinding.Bindings.Add(binding);
				}

				return multiBinding.ProvideValue(serviceProvider);
			}
		}

		// With no root object, no binding is created and the property receives null.
		return null;
	}
}

/// <summary>
/// Converter class that checks on the one hand whether there is a DataSource link for the link-value to be selected 
/// or whether it is the default value, which should also be used. After that, it attempts to convert the type so that
/// it does not throw an exception if the DataSource is missing something or something is wrong. In this case, however,
/// the DependencyProperty.UnsetValue (see Microsoft documentation) is returned for the ValueBinding to cause the ValueBinding to fall back 
/// so that the default behavior is resumed.
/// </summary>
public class DataLinkToValueConveter : IMultiValueConverter
{
	private static readonly System.Collections.Generic.HashSet<string> _reportedUnconvertibleValues = new();
	private static readonly System.Collections.Generic.Dictionary<string, int> _reportedUnconvertibleCounts = new();

	public virtual object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value[0] is LinkType linkType)
		{
			var retValue = value[1];

			string? linkedColumn = value[2] as string;
			string? currentLanguage = value[6] as string;

			if (value[4] is Model.Data.DataSource ds && value[5] is string itemId)
			{
				if (linkType == LinkType.Mapped && !string.IsNullOrEmpty(linkedColumn))
				{
					// Indexed: first match wins
					if (value[3] is IEnumerable<Model.ValueMap> vm)
					{
						var cellValue = ds.GetCell(linkedColumn, itemId, currentLanguage, true) as string;
						if (cellValue is not null)
						{
							// Value maps match the cell text exactly and case-sensitively;
							// unmatched text keeps the default value.
							var map = vm.FirstOrDefault(x => x.ColumnValue == cellValue);
							if (map is not null)
								retValue = map.Value;
						}
					}
				}
				else if (linkType == LinkType.Direct && !string.IsNullOrEmpty(linkedColumn))
				{
					var cellValue = ds.GetCell(linkedColumn, itemId, currentLanguage, true) as string;
					// An empty cell counts the same as a missing one.
					if (cellValue is not null && !string.IsNullOrEmpty(cellValue))
						retValue = cellValue;
					// Otherwise leave retValue unchanged so the property reverts to its design value.
				}
			}

			// Index 5 is read again here because itemId is scoped to the branch above and may be
			// unset.
			return Resolve(retValue, targetType, linkedColumn, value[5] as string);
		}

		return DependencyProperty.UnsetValue;
	}

	/// <summary>
	/// Converts a bound value (or its mapping), falling back to design-time defaults or <see cref="DependencyProperty.UnsetValue"/>
	/// so the binding keeps its configured behaviour instead of throwing.
	/// </summary>
	protected object Resolve(object? retValue, Type targetType, string? linkedColumn, string? itemId)
	{
		// 1) The value itself might already be a valid value for the target
		if (TryConvertToType(retValue, targetType, out var converted))
			return converted!;

		// 2) At this point, the value isn't valid for the attribute and therefore we return UnsetValue so that the binding falls back to the default behaviour.

		// But let's log it in case this isn't a physical error, but is rather caused by an incorrect configuration -> And let's only log it once so we don't spam the log.

		// Don't log if there is no layout link configured at all
		if (retValue is null || string.IsNullOrEmpty(linkedColumn))
			return DependencyProperty.UnsetValue;

		// Warnings are deduplicated per column, target type and item. The count per column and
		// type is read before it is incremented, so the first 20 distinct items (count 0 to 19)
		// each log a warning, the 21st logs the single cap notice, and later items log nothing.
		// ResetReportedColumns clears both collections together so the set and the counts stay in
		// step.
		lock (_reportedUnconvertibleValues)
		{
			var dedupeKey = $"{linkedColumn}|{targetType.Name}";
			if (_reportedUnconvertibleValues.Add($"{dedupeKey}|{itemId}"))
			{
				_reportedUnconvertibleCounts.TryGetValue(dedupeKey, out var count);
				_reportedUnconvertibleCounts[dedupeKey] = count + 1;

				// cap to avoid spam of many values
				if (count < 20)
				{
					Velmetix.Core.Log.Current?.Warning($"Layout link column '{linkedColumn}' resolved to '{retValue}' which cannot be used for this property (expected type '{targetType.Name}'). Item ID: {itemId ?? "unknown"}. Using the property's configured fallback value instead.");
				}
				else if (count == 20)
				{
					// Fire a single warning once we reach the cap
					Velmetix.Core.Log.Current?.Warning($"Layout link column '{linkedColumn}' has exceeded the reporting limit of 20 different unconvertible values. Suppressing further similar warnings to avoid log spam.");
				}
			}
		}



		return DependencyProperty.UnsetValue;
	}

	public static void ResetReportedColumns()
	{
		lock (_reportedUnconvertibleValues)
		{
			_reportedUnconvertibleValues.Clear();
			_reportedUnconvertibleCounts.Clear();
		}
	}

	public virtual object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

	/// <summary>
	/// Converts <paramref name="value"/> to <paramref name="targetType"/> and verifies the result is acceptable,
	/// returning whether the conversion was successful.
	/// </summary>
	protected bool TryConvertToType(object? value, Type targetType, out object? result)
	{
		result = ConvertToType(value, targetType);

		// UnsetValue and null are never acceptable
		if (result is null || result == DependencyProperty.UnsetValue)
		{
			result = null;
			return false;
		}

		// Reject unconvertible types
		if (!targetType.IsInstanceOfType(result))
		{
			result = null;
			return false;
		}

		return true;
	}

	protected virtual object ConvertToType(object? value, Type targetType)
	{
		// Steps in order: return the value as-is if already assignable, then the target's
		// TypeConverter, then conversion operators declared on the target type, then operators
		// declared on the value's type, and finally a conversion from the value's string form.
		TypeConverter typeConverter = TypeDescriptor.GetConverter(targetType);
		try
		{
			// If the value is the same type as the target type, we don't need to convert it
			var valueType = value!.GetType();
			if (targetType.IsAssignableFrom(valueType))
				return value;

			if (typeConverter.CanConvertFrom(valueType))
			{
				return typeConverter.ConvertFrom(value)!;
			}
			else if (HasConversionOperator(targetType, valueType))
			{
				var methods = targetType.GetMethods(BindingFlags.Public | BindingFlags.Static)
					.Where(a => a.ReturnType == targetType && a.GetParameters()[0].ParameterType == valueType && (a.Name == "op_Implicit" || a.Name == "op_Explicit"));
				if (methods.Any())
				{
					var parameter = new object[] { value };
					return methods.First().Invoke(value, parameter)!;
				}
			}
			else if (CanChangeTo(valueType, targetType))
			{
				var methods = valueType.GetMethods(BindingFlags.Public | BindingFlags.Static)
					.Where(a => a.ReturnType == targetType && (a.Name == "op_Implicit" || a.Name == "op_Explicit"));

				if (methods.Any())
				{
					var parameter = new object[] { value };
					return methods.First().Invoke(value, parameter)!;
				}
			}
			else
				return typeConverter.ConvertFrom(value.ToString()!)!; // I have no idea why this seems to be always the correct conversion function. But it is
		}
		catch (Exception)
		{
			// A failed conversion returns the original value; TryConvertToType then rejects it
			// because it is not an instance of the target type.
			return value!;
		}

		// Reached when an operator check matched but no method was selected; null is treated as a
		// failed conversion.
		return null!;
	}

	/// <summary>
	/// Looks only at operators declared on the first type that return it and take the second type
	/// as their parameter.
	/// </summary>
	private static bool HasConversionOperator(Type fromType, Type toType) =>
			fromType.GetMethods(BindingFlags.Static | BindingFlags.Public)
				.Any(a => a.ReturnType == fromType && a.GetParameters()[0].ParameterType == toType && (a.Name == "op_Implicit" || a.Name == "op_Explicit"));

	private static bool CanChangeTo(Type source, Type destination)
	{
		// Looks only at operators declared on the source type, matching by return type alone.
		return source.GetMethods(BindingFlags.Static | BindingFlags.Public).Any((MethodInfo a) => a.ReturnType == destination && (a.Name == "op_Implicit" || a.Name == "op_Explicit"));
	}
}
