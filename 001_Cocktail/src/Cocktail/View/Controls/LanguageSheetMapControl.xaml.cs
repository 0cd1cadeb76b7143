using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Velmetix;
using Velmetix.Core;
using Velmetix.Core.Undo;
using Cocktail.Model;
using Cocktail.Model.Data;

namespace Cocktail.View
{
	/// <summary>
	/// Interaction logic for LanguageSheetMapControl.xaml
	/// </summary>
	public partial class LanguageSheetMapControl : UserControl
	{
		#region DependencyProperties


			/// <summary>
			/// Defaults to null. It is filled from the bound Property's Owner when the DataContext
			/// changes, and new sheet paths are appended to it.
			/// </summary>
			public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(DataSource), typeof(LanguageSheetMapControl), new PropertyMetadata(null));
			public DataSource DataSource
			{
				get { return (DataSource)GetValue(DataSourceProperty); }
				set { SetValue(DataSourceProperty, value); }
			}

			public static readonly DependencyProperty TotalWidthProperty = DependencyProperty.Register("TotalWidth", typeof(double), typeof(LanguageSheetMapControl), new PropertyMetadata(0.0));
			public double TotalWidth
			{
				get { return (double)GetValue(TotalWidthProperty); }
				internal set { SetValue(TotalWidthProperty, value); }
			}

			public static readonly DependencyProperty LanguageSheetMapCollectionProperty = DependencyProperty.Register("LanguageSheetMapCollection", typeof(SyncedCollection<LanguageSheetMapViewModel>), typeof(LanguageSheetMapControl), new PropertyMetadata(null));
			public SyncedCollection<LanguageSheetMapViewModel> LanguageSheetMapCollection
			{
				get { return (SyncedCollection<LanguageSheetMapViewModel>)GetValue(LanguageSheetMapCollectionProperty); }
				set { SetValue(LanguageSheetMapCollectionProperty, value); }
			}
			#endregion


		#region Private member variables...
			private IUndoContext _undoContext = null;
		#endregion


		#region Constructor...
			public LanguageSheetMapControl()
			{
				InitializeComponent();

				// LayoutUpdated fires on every layout pass anywhere in the tree, so the last
				// column keeps tracking the parent's width.
				listview_mappings.LayoutUpdated += _listview_LayoutUpdated;
			}
		#endregion


		#region Private event handlers...
			bool _inLayoutUpdate = false;
			private void _listview_LayoutUpdated(object sender, EventArgs e)
			{
				if (!_inLayoutUpdate)
				{
					//--Setup some state, so we don't get to this logic while in here, e.g. setting the .Width
					//  properties will trigger the LayoutUpdated event as well.
					//  Once we get through the logic, we reset the state.
					_inLayoutUpdate = true;

					_adjustListViewWidths(listview_mappings);

					//--Reset state
					_inLayoutUpdate = false;
				}
			}

			/// <summary>
			/// Handle the UI shifting around by adjusting the lastcolumn of the listview...
			/// </summary>
			/// <param name="lv"></param>
			private void _adjustListViewWidths(ListView lv)
			{
				double totalWidth;
				// The ListView's View must be a GridView with at least one column, because
				// gridView and its last column are used without checks.
				GridView gridView = lv.View as GridView;
				FrameworkElement parent = VisualTreeHelper.GetParent(lv) as FrameworkElement;

				if (parent != null)
				{
					double padding = 0;
					Control c = parent as Control;
					if (c != null)
					{
						// Only a Control exposes Padding, so any other parent adds just the fixed
						// 5.
						padding = c.Padding.Left + c.Padding.Right;
					}
					//--Add 5, so we don't seem to run into horizontal scrollble area which we don't want/need.
					padding += 5;

					// Example: a parent 400 wide with padding 4 and 4 gives 400 - 13 = 387. With
					// other columns of 100 and 80, the last column gets 207.
					totalWidth = parent.ActualWidth - padding;

					//--Store the totalWidth...
					double saveTotalWidth = totalWidth;

					//--Subtract out the width of all columns, except for the last one...
					for (int index = 0, limit = gridView.Columns.Count - 1; index < limit; index++)
					{
						totalWidth -= gridView.Columns[index].ActualWidth;
					}


					// When the other columns already exceed the available width, the last column
					// keeps its current width rather than taking a negative one.
					if (totalWidth >= 0)
					{
						//--Now, for the last column, take up the remaining width...
						gridView.Columns[gridView.Columns.Count - 1].Width = totalWidth;
					}


					//--Update the actual observable property...
					this.TotalWidth = saveTotalWidth;

				}

			}


			/// <summary>
			/// Add new language Sheet Map
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void _addMapping_Click(object sender, RoutedEventArgs e)
			{
				if (this.LanguageSheetMapCollection != null)
				{
					this.LanguageSheetMapCollection.Add(new LanguageSheetMap());
				}
			}

		#endregion


		#region Public event handlers...
			/// <summary>
			/// DependencyPropertyChanged event, called whenever a dependency property on this
			/// control has changed, looking specifically for DataContext.
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void _dependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
			{
				//--Get the property
				Property property = this.DataContext as Property;

				if (property != null)
				{
					//--Get the observable collection that is bound to our list.
					ObservableCollection<LanguageSheetMap> observableCollection = property.Value as ObservableCollection<LanguageSheetMap>;

					// If Value is not this collection type, DataSource, the undo context and the
					// mapping collection all keep their previous values.
					if (observableCollection != null)
					{
						//--Get the datasource
						this.DataSource = property.Owner as DataSource;

						//--Set the IundoContext
						_undoContext = property.UndoContext;


						//--Create a new collection and bind to it...
						this.LanguageSheetMapCollection = new SyncedCollection<LanguageSheetMapViewModel>(observableCollection, _undoContext, item => {
							LanguageSheetMap map = item as LanguageSheetMap;
							if (map != null)
							{
								// The lambda reads the _undoContext field when each item is
								// wrapped, so it uses whatever context is current at that moment.
								return (new LanguageSheetMapViewModel(map, _undoContext));
							}
							// Items that are not a LanguageSheetMap get a null view model.
							return (null);
						});
					}
				}
			}


			/// <summary>
			/// Allow user to select a filepath as the basis for the XLSX/SpreadSheet...
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void _selectSheetButton_Click(object sender, RoutedEventArgs e)
			{
				// If we dig down, we can ignore clicking on TextBlocks, etc. and go ahead
				// all the way to the actual row/line object, then we could use this MouseLeftButtonDown..
				FrameworkElement fe = e.OriginalSource as FrameworkElement;
				if (fe != null)
				{
					//--Grab the LanguageSheetMapViewModel from the snippet...
					LanguageSheetMapViewModel languageSheetMapViewModel = fe.DataContext as LanguageSheetMapViewModel;
					if (languageSheetMapViewModel != null)
					{
						//--Configure the open file dialog box
						OpenFileDialog dlg = new OpenFileDialog();
						dlg.Filter = "Excel Files|*.xlsx;*.xls;*.xlsm;*.xltx;*.xltm;*.csv;*.ods|" +
												"All Files|*.*";

						//--Which directory to start in
						string layoutPath = Globals.Instance.RootPath;
						if (!string.IsNullOrEmpty(layoutPath))
						{
							// A RootPath that is empty or does not exist leaves the dialog on its
							// own default directory.
							if (Directory.Exists(layoutPath))
							{
								dlg.InitialDirectory = layoutPath;
							}
						}

						//--Open the dialog
						if (dlg.ShowDialog() == true)
						{
							//--Collapse it...
							string rawPath = new FilePath { RelativePath = dlg.FileName }.RelativePath;

							Property property = languageSheetMapViewModel.Properties[nameof(LanguageSheetMap.Sheet)];
							if (property != null)
							{
								// The Property setter is used instead of writing the model
								// directly, so the change goes through the Property, which carries
								// the undo context.
								property.Value = rawPath;
							}

							//--Update the DataSource, since it just stores strings for the sheet names (iow, not the old way
							//  FilePath with the dropdown for soft pointers).
							if ((this.DataSource != null) && (!this.DataSource.SheetNames.Contains(rawPath)))
							{
								// The Contains check keeps sheet names unique. Picking the same
								// file twice adds it once.
								this.DataSource.SheetNames.Add(rawPath);
							}
						}
					}
				}
				// Handled is set even when no row or file was resolved, so the click never travels
				// past this handler.
				e.Handled = true;
			}


			/// <summary>
			/// Clicked on the X to remove rows in the ListView...
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void _deleteButton_Click(object sender, RoutedEventArgs e)
			{
				if (this.LanguageSheetMapCollection != null)
				{
					// If we dig down, we can ignore clicking on TextBlocks, etc. and go ahead
					// all the way to the actual row/line object, then we could use this MouseLeftButtonDown..
					FrameworkElement fe = e.OriginalSource as FrameworkElement;
					if (fe != null)
					{
						//--Grab the LanguageSheetMapViewModel from the snippet...
						LanguageSheetMapViewModel LanguageSheetMapViewModel = fe.DataContext as LanguageSheetMapViewModel;
						if (LanguageSheetMapViewModel != null)
						{
							// Removal is by the underlying model, matching the add handler, which
							// passes a LanguageSheetMap rather than a view model.
							this.LanguageSheetMapCollection.Remove(LanguageSheetMapViewModel.Model);
						}
					}
				}
				e.Handled = true;
			}
		#endregion


		#region LanguageSheetMapViewModel helper class...
			public class LanguageSheetMapViewModel : ViewModelBase
			{
				private LanguageSheetMap _model = null;
				public LanguageSheetMapViewModel(LanguageSheetMap model, IUndoContext undoContext) : base(model, undoContext)
				{
					// The model is kept here as well so the delete handler can reach it.
					this.Model = model;
				}

				public LanguageSheetMap Model
				{
					get { return _model; }
					protected set { _model = value; }
				}
			}
		#endregion
	}
}
