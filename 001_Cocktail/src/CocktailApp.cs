namespace App.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Globalization;

    public static class LeftClickContextMenu
    {
		public static readonly DependencyProperty IsLeftClickEnabledProperty =
			DependencyProperty.RegisterAttached(ResourceStrings.Lookup(66529799), typeof(bool), typeof(LeftClickContextMenu),
				new UIPropertyMetadata(false, HandleIsEnabledChanged));

		public static bool GetIsLeftClickEnabled(DependencyObject o)
		{
			return (bool)o.GetValue(IsLeftClickEnabledProperty);
		}

		public static void SetIsLeftClickEnabled(DependencyObject o, bool value)
		{
			o.SetValue(IsLeftClickEnabledProperty, value);
		}

		private static void HandleIsEnabledChanged(object o, DependencyPropertyChangedEventArgs e)
		{
			var item = o as UIElement;
			if (item != null)
			{
				if ((e.NewValue is bool) && (bool)(e.NewValue))
				{
					if (item is System.Windows.Controls.Primitives.ButtonBase)
					{
						((System.Windows.Controls.Primitives.ButtonBase)item).Click += HandleIsLeftClickChanged;
					}
					else
					{
						item.MouseLeftButtonUp += HandleIsLeftClickChanged;
					}
				}
				else
				{
					if (item is System.Windows.Controls.Primitives.ButtonBase)
					{
						((System.Windows.Controls.Primitives.ButtonBase)item).Click -= HandleIsLeftClickChanged;
					}
					else
					{
						item.MouseLeftButtonUp -= HandleIsLeftClickChanged;
					}
				}
			}
		}

		private static void HandleIsLeftClickChanged(object sender, RoutedEventArgs e)
		{
			var item = sender as FrameworkElement;
			if (item != null)
			{
				if (((FrameworkElement)item.ContextMenu).DataContext == null)
					((FrameworkElement)item.ContextMenu).SetBinding(FrameworkElement.DataContextProperty, new Binding() { Source = item.DataContext });
				item.ContextMenu.IsOpen = true;
			}
		}

    }

#if EDITION_B_COPY // edition-B SVG tool (its twin: SvgToolViewModel), out of the build
    public sealed class SvgLayerTool : RectangleTool
    {
        public SvgLayerTool(LayoutViewModel Parent) : base(Parent)
        {
        }

        private Cocktail.Model.Tools.SvgTool _Svg;

        protected override void Initialize()
        {
            Name = ResourceStrings.Lookup(66539008);
            Description = ResourceStrings.Lookup(66539059);
            Icon = Application.Current.Resources[ResourceStrings.Lookup(66539049)] as System.Windows.Media.Geometry;
            _Svg = new Cocktail.Model.Tools.SvgTool();
            Properties = new Velmetix.Core.PropertyCollection(_Svg, Velmetix.Core.Undo.UndoManager.NullContext);
        }

        protected override Cocktail.Model.Layers.BaseRectangleLayer GetNewLayerModel()
        {
            return new Cocktail.Model.Layers.SvgLayer()
            {
                Left = Left,
                Top = Top,
                Width = GetWidth(),
                Height = GetHeight(),
                FileName = _Svg.FileName.Clone(),
				Stretch = _Svg.Stretch,
				StretchDirection = _Svg.StretchDirection,
            };
        }
    }
#endif


#if EDITION_B_COPY // edition-B copy of LayerSelectionControl, out of the build with LayerTreeView.xaml
    public sealed partial class LayerTreeView : System.Windows.Controls.UserControl
    {
        public LayerTreeView()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SelectedLayerIdProperty = DependencyProperty.Register(ResourceStrings.Lookup(66528995), typeof(string),
                typeof(LayerTreeView), new PropertyMetadata(null));

        public string SelectedLayerId
        {
            get { return (string)GetValue(SelectedLayerIdProperty); }
            set { SetValue(SelectedLayerIdProperty, value); }
        }


        public static readonly DependencyProperty SelectedLayerProperty = DependencyProperty.Register(ResourceStrings.Lookup(66529045), typeof(Cocktail.Model.Layer),
                typeof(LayerTreeView), new PropertyMetadata(null, HandleSelectedLayerChanged));

        public Cocktail.Model.Layer SelectedLayer
        {
            get { return (Cocktail.Model.Layer)GetValue(SelectedLayerProperty); }
            set { SetValue(SelectedLayerProperty, value); }
        }

        private static void HandleSelectedLayerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var logics = d as LayerTreeView;
            if (logics != null)
            {
                var layer = e.NewValue as Cocktail.Model.Layer;
                if (layer != null)
                    logics.SelectedLayerId = layer.UniqueId;
            }
        }


        public static readonly DependencyProperty ExcludeLayerProperty = DependencyProperty.Register(ResourceStrings.Lookup(66529033), typeof(Cocktail.Model.Layer),
                typeof(LayerTreeView), new PropertyMetadata(null));

        public Cocktail.Model.Layer ExcludeLayer
        {
            get { return (Cocktail.Model.Layer)GetValue(ExcludeLayerProperty); }
            set { SetValue(ExcludeLayerProperty, value); }
        }


        public static readonly DependencyProperty CurrentLayoutProperty = DependencyProperty.Register(ResourceStrings.Lookup(66529084), typeof(Cocktail.Model.Layout),
                typeof(LayerTreeView), new PropertyMetadata(null));

        public Cocktail.Model.Layout CurrentLayout
        {
            get { return (Cocktail.Model.Layout)GetValue(CurrentLayoutProperty); }
            set { SetValue(CurrentLayoutProperty, value); }
        }

        private void HandleOutlineSelected(object sender, RoutedEventArgs e)
        {
            var item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                var layer = item.DataContext as Cocktail.Model.Layer;
                if (layer != null)
                {
                    SelectedLayer = layer;
                }
            }
            e.Handled = true;
        }

        private void HandleControlLoaded(object sender, RoutedEventArgs e)
        {
			var doc = AppSession.Instance.CurrentTabItem as LayoutViewModel;
			if (doc != null)
			{
				CurrentLayout = doc.Model;

				var layerLogics = doc.FindLayerByUniqueId(SelectedLayerId);
				if (layerLogics != null)
					SelectedLayer = layerLogics.Model;
			}
        }
    }
#endif

    public sealed partial class VersionMismatchDialog : System.Windows.Window
    {
        public VersionMismatchDialog() {
            InitializeComponent();
        }

        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(ResourceStrings.Lookup(66523012), typeof(string),
                typeof(VersionMismatchDialog), new PropertyMetadata(string.Empty, HandleDataContextChanged));

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }


        public static readonly DependencyProperty DataVersionProperty = DependencyProperty.Register(ResourceStrings.Lookup(66530226), typeof(Cocktail.Model.DataVersion),
                typeof(VersionMismatchDialog), new PropertyMetadata(null, HandleDataContextChanged));

        public Cocktail.Model.DataVersion DataVersion
        {
            get { return (Cocktail.Model.DataVersion)GetValue(DataVersionProperty); }
            set { SetValue(DataVersionProperty, value); }
        }


        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(ResourceStrings.Lookup(66530598), typeof(string),
                typeof(VersionMismatchDialog), new PropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }


        public static readonly DependencyProperty AcceptTextProperty = DependencyProperty.Register(ResourceStrings.Lookup(66530208), typeof(string), typeof(VersionMismatchDialog),
            new PropertyMetadata(ResourceStrings.Lookup(66530257)));

        public string AcceptText
        {
            get { return (string)GetValue(AcceptTextProperty); }
            set { SetValue(AcceptTextProperty, value); }
        }


        public static readonly DependencyProperty RejectTextProperty = DependencyProperty.Register(ResourceStrings.Lookup(66530270), typeof(string), typeof(VersionMismatchDialog),
            new PropertyMetadata(ResourceStrings.Lookup(66530255)));

        public string RejectText
        {
            get { return (string)GetValue(RejectTextProperty); }
            set { SetValue(RejectTextProperty, value); }
        }

        private static void HandleDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = d as VersionMismatchDialog;
            if (notifier != null && notifier.DataVersion != null && !string.IsNullOrEmpty(notifier.FileName)
                && notifier.DataVersion.Number > Cocktail.Globals.Instance.EditorVersion)
            {
                notifier.Message = notifier.FileName + ResourceStrings.Lookup(66530296) + notifier.DataVersion.Number.ToString(3) + ResourceStrings.Lookup(66529292) + notifier.DataVersion.Number.ToString(3) + ResourceStrings.Lookup(66529490);
                notifier.AcceptText = ResourceStrings.Lookup(66529480);
            }
        }

        private void HandleAcceptButtonClicked(object sender, RoutedEventArgs e)
        {
            if (AcceptText == ResourceStrings.Lookup(66529525))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ResourceStrings.Lookup(66529511)) { UseShellExecute = true });
            }
            else if (AcceptText == ResourceStrings.Lookup(66529480))
            {
                Updater.CheckForUpdates(DataVersion.Number);
            }
            Close();
        }

        private void HandleRejectButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

#if EDITION_B_COPY // edition-B copy of the SVG layer view model (CocktailApp/ViewModel/LayoutEditor/LayerViewModels/SvgLayerViewModel.cs), out of the build
    public sealed class SvgLayerViewModel : LayerViewModel
    {
        public SvgLayerViewModel(Cocktail.Model.Layers.SvgLayer model, Velmetix.Core.Undo.IUndoContext undoContext, Velmetix.Core.ViewModelBase parent) : base(model, undoContext, parent)
        {
            Manipulator = new BoundsDragManipulator(this, ParentLayout)
            {
                TopProperty = Properties[ResourceStrings.Lookup(66532080)],
                LeftProperty = Properties[ResourceStrings.Lookup(66532094)],
                WidthProperty = Properties[ResourceStrings.Lookup(66527029)],
                HeightProperty = Properties[ResourceStrings.Lookup(66527009)],
                RotationProperty = Properties[ResourceStrings.Lookup(66532069)]
            };

            OpacityMask = new BrushPropertyViewModel(model.OpacityMask.DesignValue, undoContext, this);
        }

		private BrushPropertyViewModel _opacityMask;
		public BrushPropertyViewModel OpacityMask
		{
			get { return _opacityMask; }
			set { _opacityMask = value; }
		}

		public override void Release()
		{
			OpacityMask.Release();
			OpacityMask = null;
			base.Release();
		}
    }
#endif

    public sealed class DecimalToPercentConverter : System.Windows.Data.IValueConverter
    {
        public DecimalToPercentConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return decimal.Parse(value.ToString()).ToString(ResourceStrings.Lookup(66525768));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal number;
            if (decimal.TryParse(value.ToString().TrimEnd(' ', '%'), out number))
            {
                return number / 100;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    public sealed partial class ProfileNameDialog : System.Windows.Window
    {
        public ProfileNameDialog()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ProfileNameProperty = DependencyProperty.Register(ResourceStrings.Lookup(66527623), typeof(string),
                typeof(ProfileNameDialog), new PropertyMetadata(string.Empty));


        public string ProfileName
        {
            get { return (string)GetValue(ProfileNameProperty); }
            set { SetValue(ProfileNameProperty, value); }
        }

        private void HandleOKButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void HandleCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public sealed partial class BlankPanel : System.Windows.Controls.UserControl {
        public BlankPanel() {
            InitializeComponent();
        }
    }
    public sealed class ConfigDocument : Cocktail.ViewModel.TabItemViewModel
    {
        private Cocktail.Model.Config Data;
        protected string ConfigFilePath;

        public ConfigDocument()
            : base(null, new Velmetix.Core.Undo.UndoContext(null))
        {
        }

        public ConfigDocument(Cocktail.Model.Config model, string filePath = null)
            : base(model, new Velmetix.Core.Undo.UndoContext(null))
        {
            Data = model;
            ConfigFilePath = filePath;
        }

		public Cocktail.Model.Config Model
		{
			get
			{
				return Data;
			}
			set
			{
				Data = value;
				Properties = new Velmetix.Core.PropertyCollection(Data, UndoContext);
				OnPropertyChanged(ResourceStrings.Lookup(66533549));
			}
		}

		public override string Name
		{
			get { return "Settings"; }
		}

		public string FilePath
		{
			get => ConfigFilePath;
			set
			{
				ConfigFilePath = value;
				OnPropertyChanged(ResourceStrings.Lookup(66523012));
				OnPropertyChanged(ResourceStrings.Lookup(66521729));
			}
		}

        public override bool Save(bool saveAs = false)
        {
			using (var sw = new System.IO.FileStream(FilePath, System.IO.FileMode.Create))
			{
				var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Cocktail.Model.Config), string.Empty);
				serializer.Serialize(sw, Model);
			}
			UndoContext.SetSaved();
			return true;
        }

        public void LoadConfig(string value)
        {
            FilePath = value;
			try
			{
				using (var sr = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
				{
					var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Cocktail.Model.Config), string.Empty);
					Model = serializer.Deserialize(sr) as Cocktail.Model.Config;
				}
			}
			catch
			{
                Model = new Cocktail.Model.Config();
				Save(false);
			}
			Properties = new Velmetix.Core.PropertyCollection(Model, UndoContext);
        }
    }

    public sealed class EqualityToGridLengthConverter : System.Windows.Data.IValueConverter
    {
        public EqualityToGridLengthConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value.ToString() == parameter.ToString())
            {
                return new GridLength(1, GridUnitType.Star);
            }
            else
            {
                return new GridLength(0, GridUnitType.Auto);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

#if EDITION_B_COPY // edition-B copy of Cocktail.ViewModel.LayoutEditor.ImageLayerViewModel, out of the build
    public sealed class ImageLayerViewModel : LayerViewModel
    {
        public ImageLayerViewModel(Cocktail.Model.Layers.ImageLayer model, Velmetix.Core.Undo.IUndoContext undoContext, Velmetix.Core.ViewModelBase parent) : base(model, undoContext, parent)
        {
            Manipulator = new BoundsDragManipulator(this, ParentLayout)
            {
                TopProperty = Properties[ResourceStrings.Lookup(66532080)],
                LeftProperty = Properties[ResourceStrings.Lookup(66532094)],
                WidthProperty = Properties[ResourceStrings.Lookup(66527029)],
                HeightProperty = Properties[ResourceStrings.Lookup(66527009)],
                RotationProperty = Properties[ResourceStrings.Lookup(66532069)]
            };
            OpacityMask = new BrushPropertyViewModel(model.OpacityMask.DesignValue, undoContext, this);
        }

		public override void Release()
		{
			OpacityMask.Release();
			OpacityMask = null;
			base.Release();
		}

        private BrushPropertyViewModel _opacityMask;
		public BrushPropertyViewModel OpacityMask
		{
			get { return _opacityMask; }
			set { _opacityMask = value; }
		}
    }
#endif

    public sealed class IntLessThanToVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public IntLessThanToVisibilityConverter()
        {
        }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
				return DependencyProperty.UnsetValue;

			var currentPos = (int)values[0];
			var index = (int)values[1];

			if (currentPos < index)
				return Visibility.Visible;
			if (parameter != null && bool.TryParse(parameter.ToString(), out bool trim))
			{
				if (trim)
					return Visibility.Hidden;
			}
			return Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException(ResourceStrings.Lookup(66521615));
		}
	}  

    public sealed class BottomMarginConverter : System.Windows.Data.IValueConverter
    {

        public BottomMarginConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            return new Thickness(0, 0, 0, (double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
