/*
 * Supplies the editor for a data link's value map: a list of key/value rows, plus a converter that
 * shifts a column by the width of the delete column. When the DataContext becomes a Property whose
 * Value is a DataLink, LinkMap is rebuilt from the link's ValueMap, and CreateModelView wraps each
 * model in a ValueMapViewModel that shares the property's undo context. The add and delete buttons
 * change LinkMap. ResizeGrid runs on layout passes of linkList, gives the last grid column the
 * width the others leave, and publishes the parent's usable width as TotalWidth.
 */
namespace App.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using Cocktail.View;
	using Velmetix.Controls;
	using Velmetix.Core;
	using Velmetix.Core.Undo;

	/// <summary>
	/// Expects values[0] to be the check-box-column flag and values[1] the delete column width.
	/// When the flag is true and the width is a double, it returns the negated width (24 gives
	/// -24); in every other case it returns 0, so nothing moves.
	/// </summary>
	public sealed class NegateIfEnabledConverter :
		System.Windows.Data.IMultiValueConverter
	{
		public object Convert(
			object[] values,
			System.Type targetType,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			var checkBoxColumnEnabled = values[0];
			if (checkBoxColumnEnabled is bool)
			{
				var enabled = (bool)checkBoxColumnEnabled;
				if (enabled)
				{
					var deleteColumnWidth = values[1];
					if (deleteColumnWidth is double)
					{
						double deleteColumnWidthD =
							(double)deleteColumnWidth;
						return -deleteColumnWidthD;
					}
				}
			}
			return 0d;
		}

		public object[] ConvertBack(
			object value,
			System.Type[] targetTypes,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			// The converter is one-way: any binding that pushes a value back through it throws.
			throw new System.NotSupportedException(
				"Cannot convert back");
		}
	}

	public sealed partial class ValueMapEditor :
		System.Windows.Controls.UserControl
	{
		public static readonly System.Windows.DependencyProperty
			TotalWidthProperty =
				System.Windows.DependencyProperty.Register(
					"TotalWidth",
					typeof(double),
					typeof(ValueMapEditor),
					new System.Windows.PropertyMetadata(0.0));

		public double TotalWidth
		{
			get
			{
				return (double)GetValue(TotalWidthProperty);
			}
			internal set
			{
				SetValue(TotalWidthProperty, value);
			}
		}

		/// <summary>
		/// Guard flag set while ResizeGrid runs from the LayoutUpdated handler, so the handler does
		/// not call ResizeGrid again while it is already running.
		/// </summary>
		bool _layouted;

		public ValueMapEditor()
		{
			this.InitializeComponent();
			this.DataContextChanged +=
				new System.Windows.DependencyPropertyChangedEventHandler(
					ValueMapEditor_DataContextChanged);
			linkList.LayoutUpdated += new System.EventHandler((o, e) =>
			{
				if (!_layouted)
				{
					_layouted = true;
					ResizeGrid(linkList);
					_layouted = false;
				} });
		}

		/// <summary>
		/// Subtracts the parent's left and right padding (only when the parent is a Control) plus 5
		/// from the parent's ActualWidth. It then subtracts the ActualWidth of every column but the
		/// last, and the remainder becomes the last column's width. Example: parent 400, padding
		/// 10, earlier columns 100 and 150 give 400 - 15 - 250 = 135. A negative remainder leaves
		/// the last column unchanged. TotalWidth gets the width after padding only (385 here).
		/// </summary>
		private void ResizeGrid(System.Windows.Controls.ListView list)
		{
			var gridView =
				list.View as System.Windows.Controls.GridView;
			var parent = System.Windows.Media.VisualTreeHelper.GetParent(
				list) as System.Windows.FrameworkElement;
			if (parent != null)
			{
				double padding = 0;
				var ctl = parent as System.Windows.Controls.Control;
				if (ctl != null)
				{
					padding = ctl.Padding.Left + ctl.Padding.Right;
				}
				padding += 5;
				var widthLeft = parent.ActualWidth - padding;
				var maxWidth = widthLeft;
				int i;
				int size;
				size = gridView.Columns.Count - 1;
				for (
					i = 0;
					i <
					size;
					++i)
				{
					widthLeft -= gridView.Columns[i].ActualWidth;
				}
				if (widthLeft >= 0)
				{
					gridView.Columns[gridView.Columns.Count - 1].Width =
						widthLeft;
				}
				TotalWidth = maxWidth;
			}
		}

		/// <summary>
		/// Acts only when the new DataContext is a Property wrapping a DataLink; any other context
		/// leaves LinkMap and the parent choices as they were.
		/// </summary>
		void ValueMapEditor_DataContextChanged(
			object sender,
			System.Windows.DependencyPropertyChangedEventArgs e)
		{
			Velmetix.Core.Property property =
				this.DataContext as Velmetix.Core.Property;
			if (property != null)
			{
				Cocktail.Model.DataLink attribute =
					property.Value as Cocktail.Model.DataLink;
				if (attribute != null)
				{
					// Built from attribute.ValueMap and the property's undo context, with
					// CreateModelView as the factory that turns each model item into its view
					// model. The add and delete handlers below pass ValueMap model objects to it.
					this.LinkMap =
						new Velmetix.Core.SyncedCollection<ValueMapViewModel>(
							attribute.ValueMap,
							property.UndoContext,
							o => CreateModelView(o));
					if (Cocktail.Globals.Instance.CurrentProject != null)
					{
						// The choices are every distinct column key across all data sources of the
						// current project. This step is skipped when no project is open.
						this.parentEditor.ItemsSource =
							Cocktail.Globals.Instance.CurrentProject.DataSources.SelectMany(
								o => o.Columns.Keys).Distinct().ToList();
					}
				}
			}
		}
		/// <summary>
		/// Returns null for anything that is not a ValueMap. With a Property context, the view
		/// model uses the property's undo context. If the metadata is also a
		/// DataLinkPropertyAttribute, the Value property gets that metadata and templates from
		/// application resources keyed by InnerEditor and, when set, InnerExtendedEditor. Without a
		/// Property context, the framework's current undo context is used.
		/// </summary>
		private ValueMapViewModel CreateModelView(object
			model)
		{
			Cocktail.Model.ValueMap valueMap =
				model as Cocktail.Model.ValueMap;
			if (valueMap != null)
			{
				Velmetix.Core.Property property =
					this.DataContext as Velmetix.Core.Property;
				ValueMapViewModel map;
				if (property != null)
				{
					map = new ValueMapViewModel(
						valueMap, property.UndoContext);
					Cocktail.Model.DataLinkPropertyAttribute
						attribute = property.Metadata as
						Cocktail.Model.DataLinkPropertyAttribute;
					if (attribute != null)
					{
						map.Properties["Value"].SetMetadata(attribute);
						string dataTemplateKey =
							attribute.InnerEditor;
						// TryFindResource yields null for a missing key, and the as cast yields
						// null for a resource that is not a DataTemplate, so DataTemplate can end
						// up null.
						map.Properties["Value"].DataTemplate =
							System.Windows.Application.Current.
							TryFindResource(
								dataTemplateKey) as
							System.Windows.DataTemplate;
						dataTemplateKey = attribute.InnerExtendedEditor;
						if (dataTemplateKey != null)
						{
							map.Properties["Value"].ExtendedDataTemplate =
								System.Windows.Application.Current.
								TryFindResource(
									dataTemplateKey) as
								System.Windows.DataTemplate;
						}
					}
				}
				else
				{
					map = new ValueMapViewModel(
						valueMap, Velmetix.Core.Framework.
						Instance.UndoManager.CurrentContext);
				}
				return map;
			}
			return null;
		}

		public Velmetix.Core.SyncedCollection<ValueMapViewModel>
			LinkMap
		{
			get
			{
				return (Velmetix.Core.SyncedCollection<ValueMapViewModel>)
					GetValue(LinkMapProperty);
			}
			set
			{
				SetValue(LinkMapProperty, value);
			}
		}

		public static readonly System.Windows.DependencyProperty
			LinkMapProperty =
				System.Windows.DependencyProperty.Register(
					"LinkMap",
					typeof(Velmetix.Core.SyncedCollection<ValueMapViewModel>),
					typeof(ValueMapEditor),
					new
						System.Windows.PropertyMetadata(
							null));

		/// <summary>
		/// Adds an empty-keyed row whose value type is the first generic argument of the property
		/// value's type. A string type gets an empty string; any other type gets a default instance
		/// from Activator.CreateInstance (typeof(int) gives 0). A non-generic value adds nothing.
		/// </summary>
		void AddButton_Click(object sender,
			System.Windows.RoutedEventArgs e)
		{
			Velmetix.Core.Property property =
				this.DataContext as Velmetix.Core.Property;
			if (property != null)
			{
				object att = property.Value;
				var t = att.GetType();
				if (t.IsGenericType)
				{
					var gargs = t.GetGenericArguments();
					var gt = gargs[0];
					if (gt == typeof(string))
					{
						this.LinkMap.Add(
							new Cocktail.Model.ValueMap(
								string.Empty,
								string.Empty));
						return;
					}
					object valueRold = System.Activator.
						CreateInstance(gt);
					this.LinkMap.Add(
						new Cocktail.Model.ValueMap(
							string.Empty,
							valueRold));
				}
			}
		}

		/// <summary>
		/// Finds the row through the DataContext of the element that raised the click and removes
		/// that row's model from LinkMap. The event is marked handled even when nothing was
		/// removed.
		/// </summary>
		void DeleteButton_Click(object sender,
			System.Windows.RoutedEventArgs e)
		{
			if (this.LinkMap != null)
			{
				var elem = e.OriginalSource as
					System.Windows.FrameworkElement;
				if (elem != null)
				{
					var map = elem.DataContext as ValueMapViewModel;
					if (map != null)
					{
						this.LinkMap.Remove(
							map.Model);
					}
				}
			}
			e.Handled = true;
		}
	}
}
