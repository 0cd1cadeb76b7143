using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Cocktail.Model.Data;
using Cocktail.ViewModel;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.View
{
    /// <summary>
    /// A control that shows layouts from the data source
    /// </summary>
    public sealed partial class PreviewControl : UserControl
    {
        #region Fields

        private bool _initializeContent = true;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PreviewControl()
        {
            lock (mutex)
            {
                InitializeComponent();
                LayerList.DataContext = null;
            }
        }


        /// <summary>
        /// A dependency property data source for a list of items
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(DataSource), typeof(PreviewControl),
                new PropertyMetadata(null, DataSourcePropertyChanged));
        /// <summary>
        /// A dependency property for the current layout
        /// </summary>
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register("Layout", typeof(LayoutViewModel), typeof(PreviewControl),
                new PropertyMetadata(null));
        /// <summary>
        /// A dependency property for the layer list for the current layout
        /// </summary>
        public static readonly DependencyProperty LayersProperty =
            DependencyProperty.Register("Layers", typeof(IEnumerable<LayerViewModel>), typeof(PreviewControl),
                new PropertyMetadata(null));

        /// <summary>
        /// A dependency property for the item id
        /// </summary>
        public static readonly DependencyProperty ItemIdProperty =
            DependencyProperty.Register("ItemId", typeof(string), typeof(PreviewControl),
                new PropertyMetadata(null, ItemIdPropertyChanged));

        /// <summary>
        /// A dependency property for the page side
        /// </summary>
        public static readonly DependencyProperty SideProperty =
            DependencyProperty.Register("Side", typeof(PageSide), typeof(PreviewControl),
                new PropertyMetadata(PageSide.Front, SidePropertyChanged));

        /// <summary>
        /// A dependency property to indicate if the bleed area should be removed
        /// </summary>
        public static readonly DependencyProperty RemoveBleedProperty =
            DependencyProperty.Register("RemoveBleed", typeof(bool), typeof(PreviewControl),
                new PropertyMetadata(false));

        /// <summary>
        /// A dependency property to indicate if the layout should report errors
        /// </summary>
        public static readonly DependencyProperty ReportErrorsProperty =
            DependencyProperty.Register("ReportErrors", typeof(bool), typeof(PreviewControl),
                new PropertyMetadata(false));

        /// <summary>
        /// A dependency property to indicate the current language
        /// </summary>
        public static readonly DependencyProperty CurrentLanguageProperty =
            DependencyProperty.Register("CurrentLanguage", typeof(string), typeof(PreviewControl),
                new PropertyMetadata(null));

        /// <summary>
        /// A dependency property for the zoom level
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(PreviewControl),
                new PropertyMetadata(1.0));


        #region Backing Fields

        /// <summary>
        /// A static mutex to keep other threads from getting partway through initializing this control
        /// </summary>
        private static readonly object mutex = new object();

        #endregion


        /// <summary>
        /// Gets whether the control refreshes its content when the data source, item id or side changes.
        /// </summary>
        public bool IsRefreshEnabled()
        {
            return _initializeContent;
        }
        
        /// <summary>
        /// Sets whether the control refreshes its content.
        /// Set value to true to begin auto-populating panel. Set value to
        /// false to prevent panel from autofilling.
        /// </summary>
        public void SetRefreshEnabled(bool initialized)
        {
            _initializeContent = initialized;

        }

        /// <summary>
        /// Gets or sets whether the control picks the item's layout itself when the data source, item id or side changes.
        /// </summary>
        public bool AutoSetLayout
        {
            get { return IsRefreshEnabled(); }
            set { SetRefreshEnabled(value); }
        }

        /// <summary>
        /// A dependency property to indicate if cut lines are drawn around the card
        /// </summary>
        public static readonly DependencyProperty DrawCutLinesProperty =
            DependencyProperty.Register("DrawCutLines", typeof(bool), typeof(PreviewControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether cut lines are drawn around the card
        /// </summary>
        public bool DrawCutLines
        {
            get { return (bool)GetValue(DrawCutLinesProperty); }
            set { SetValue(DrawCutLinesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the project data for populating the layout from a data item
        /// </summary>
        public DataSource DataSource
        {
            get { return (DataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
        private static void DataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tempEditor = d as PreviewControl;

            if (tempEditor != null && tempEditor.IsRefreshEnabled())
            {
                tempEditor.ResolveLayout();
            }
        }

        /// <summary>
        /// Gets or sets the current layout
        /// </summary>
        public LayoutViewModel Layout
        {
            get { return (LayoutViewModel)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        /// <summary>
        /// Gets or sets the layers of the current layout
        /// </summary>
        public IEnumerable<LayerViewModel> Layers
        {
            get { return (IEnumerable<LayerViewModel>)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the id of the data item
        /// </summary>
        public string ItemId
        {
            get { return (string)GetValue(ItemIdProperty); }
            set { SetValue(ItemIdProperty, value); }
        }
        private static void ItemIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tempEditor = d as PreviewControl;
            if (tempEditor != null && tempEditor.IsRefreshEnabled())
            {
                tempEditor.ResolveLayout();
            }
        }

        /// <summary>
        /// Gets or sets the page side
        /// </summary>
        public PageSide Side
        {
            get { return (PageSide)GetValue(SideProperty); }
            set { SetValue(SideProperty, value); }
        }
        private static void SidePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tempEditor = d as PreviewControl;
            if (tempEditor != null && tempEditor.IsRefreshEnabled())
            {
                tempEditor.ResolveLayout();
            }
        }

        /// <summary>
        /// Gets or sets whether the bleed area should be removed
        /// </summary>
        public bool RemoveBleed
        {
            get { return (bool)GetValue(RemoveBleedProperty); }
            set { SetValue(RemoveBleedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the layout should report errors
        /// </summary>
        public bool ReportErrors
        {
            get { return (bool)GetValue(ReportErrorsProperty); }
            set { SetValue(ReportErrorsProperty, value); }
        }

        /// <summary>
        /// Gets the layout side and update the content in the child panel
        /// </summary>
        public void ResolveLayout()
        {
            if (DataSource != null &&
                ItemId != null && DataSource.AllIds.Contains(ItemId))
            {
                string layoutId = Side == PageSide.Front
                    ? DataSource.GetFrontLayoutAddress(ItemId)
                    : DataSource.GetBackLayoutAddress(ItemId);

                if (!string.IsNullOrEmpty(layoutId))
                {
                    var layout = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(l => l.UniqueId == layoutId);

                    if (layout != null)
                    {
                        SetLayout(new LayoutViewModel(layout, null));
                        return;
                    }
                }
            }
            
            // default if nothing matches
            LayerList.DataContext = null;
            
        }

        /// <summary>
        /// Sets the layout shown by the control
        /// </summary>
        /// <param name="toSet">The layout to be set to DataContext</param>
        public void SetLayout(LayoutViewModel toSet)
        {
            Layout = toSet;
            LayerList.DataContext = toSet;

            if (toSet != null)
            {
                Layers = toSet.Layers;
            }
            else
            {
                Layers = null;
            }
        }

        /// <summary>
        /// Sets a single layer to be shown by the control
        /// </summary>
        /// <param name="toSet">The layer to be set to DataContext</param>
        public void SetLayer(LayerViewModel toSet)
        {
            SetRefreshEnabled(false);
            LayerList.DataContext = toSet;
            if (toSet == null)
            {
                Layers = null;
                Layout = null;
                return;
            }
            Layers = new List<LayerViewModel>() { toSet };
            Layout = toSet.ParentLayout;
        }

        /// <summary>
        /// Gets or sets the current language from the configuration
        /// </summary>
        public string CurrentLanguage
        {
            get { return (string)GetValue(CurrentLanguageProperty); }
            set { SetValue(CurrentLanguageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the zoom level
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            var layout = LayerList.DataContext as LayoutViewModel;
            if (layout != null && RemoveBleed)
            {
                // If we are removing bleed, we want to make the clipping area include the bleed, so content isn't cut off.

                var bleed = layout.Model.BleedArea;
                var width = layout.Model.Width + (bleed * 2);
                var height = layout.Model.Height + (bleed * 2);
                return new RectangleGeometry(new Rect(0, 0, width, height));
            }

            return base.GetLayoutClip(layoutSlotSize);
        }
    }
}
