using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Cocktail;
using Cocktail.Model;
using Cocktail.ViewModel;

namespace Cocktail.View
{
    /// <summary>
    /// Interaction logic for LayerSelectionControl.xaml
    /// </summary>
    public partial class LayerSelectionControl : UserControl
    {
		#region Dependency properties...
			public static readonly DependencyProperty SelectedLayerIdProperty = DependencyProperty.Register("SelectedLayerId", typeof(string), typeof(LayerSelectionControl), new PropertyMetadata(null));
			/// <summary>
			/// User can put in a specific LayerId.
			/// </summary>
			public string SelectedLayerId
			{
				get { return (string)GetValue(SelectedLayerIdProperty); }
				set { SetValue(SelectedLayerIdProperty, value); }
			}

			/// <summary>
			/// This callback copies the new layer's UniqueId into SelectedLayerId. Setting
			/// SelectedLayer to null leaves the id unchanged.
			/// </summary>
			public static readonly DependencyProperty SelectedLayerProperty = DependencyProperty.Register("SelectedLayer", typeof(Layer), typeof(LayerSelectionControl), new PropertyMetadata(null, (item, args) => 
			{
				LayerSelectionControl control = item as LayerSelectionControl;
				if (control != null)
				{
					Layer model = args.NewValue as Layer;
					if (model != null)
					{
						control.SelectedLayerId = model.UniqueId;
					}
				}
			}));
			/// <summary>
			/// ... or use the actual Selected Layer
			/// </summary>
			public Layer SelectedLayer
			{
				get { return (Layer)GetValue(SelectedLayerProperty); }
				set { SetValue(SelectedLayerProperty, value); }
			}

			public static readonly DependencyProperty ExcludeLayerProperty = DependencyProperty.Register("ExcludeLayer", typeof(Layer), typeof(LayerSelectionControl), new PropertyMetadata(null));
			public Layer ExcludeLayer
			{
				get { return (Layer)GetValue(ExcludeLayerProperty); }
				set { SetValue(ExcludeLayerProperty, value); }
			}

			public static readonly DependencyProperty CurrentLayoutProperty = DependencyProperty.Register("CurrentLayout", typeof(Layout), typeof(LayerSelectionControl), new PropertyMetadata(null));
			public Layout CurrentLayout
			{
				get { return (Layout)GetValue(CurrentLayoutProperty); }
				set { SetValue(CurrentLayoutProperty, value); }
			}
		#endregion


		#region Constructor...
			public LayerSelectionControl()
            {
                InitializeComponent();
            }
		#endregion


		#region Private event handlers/helpers...
			/// <summary>
			/// Determine which item has been clicked on, and highlight it, as well
			/// as give the caller handle to the selection as well...
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void _treeView_Layers_Select(object sender, RoutedEventArgs e)
			{
				// Only clicks whose original source is a TreeViewItem select a layer.
				TreeViewItem tvi = e.OriginalSource as TreeViewItem;

				if (tvi != null)
				{
					Layer info = tvi.DataContext as Layer;
					if (info != null)
					{
						//--Set the dependency property, selecting the layer...
						this.SelectedLayer = info;
					}
				}
				// Handled ends the routed event here, so handlers further up the tree never see
				// this selection.
				e.Handled = true;
			}


			/// <summary>
			/// When the control is ready, setup the bindings...
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void _this_Loaded(object sender, RoutedEventArgs e)
			{
				//--Let other code know the current layout;
				TabItemViewModel tab = Globals.Instance.CurrentTabItem;
				LayoutViewModel layoutViewModel = tab as LayoutViewModel;
				// CurrentLayout and SelectedLayer are set only when the current tab is a layout.
				// Any other tab leaves them as they were.
				if (layoutViewModel != null)
				{
					//--Set the control's layout...
					this.CurrentLayout = layoutViewModel.Model;

					//--Set the control's layer...
					LayerViewModel layer = layoutViewModel.GetLayerById(this.SelectedLayerId);
					if (layer != null)
					{
						this.SelectedLayer = layer.Model;
					}
				}
			}
        #endregion
    }
}
