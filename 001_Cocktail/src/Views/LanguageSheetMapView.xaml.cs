/*
 * A WPF user control that edits a list of LanguageSheetMap models taken from a Velmetix Property
 * in its DataContext. When that DataContext arrives, dataContextChanged wraps the property's
 * ObservableCollection in a SyncedCollection of LanguageSheetMapViewModel. That collection shares
 * the property's undo context. The add and delete buttons change the collection through model
 * objects. On each layout update the grid's last column is stretched to fill the remaining width.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Velmetix.Controls;
using Velmetix.Core;
using Velmetix.Core.Undo;
using Cocktail.Model.Data;
using System.Collections.ObjectModel;

namespace App.Views
{
	public sealed partial class LanguageSheetMapView : UserControl
	{
		/// <summary>
		/// Taken from the bound Property and passed to every view model the synced collection
		/// creates.
		/// </summary>
		private IUndoContext undoContext;
		/// <summary>
		/// Guards against entering resizeList again while it is already running.
		/// </summary>
		private bool resizing = false;

		public LanguageSheetMapView()
		{
			InitializeComponent();

			this.listView.LayoutUpdated += ( s, e ) =>
			{
				if ( this.resizing == false )
				{
					this.resizing = true;
					this.resizeList( this.listView );
					this.resizing = false;
				}
			};
		}


		public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(Cocktail.Model.Data.DataSource), typeof(LanguageSheetMapView),
			new PropertyMetadata( null ) );

		public Cocktail.Model.Data.DataSource DataSource
		{
			get { return (Cocktail.Model.Data.DataSource) this.GetValue( LanguageSheetMapView.DataSourceProperty ); }
			set { this.SetValue( LanguageSheetMapView.DataSourceProperty, value ); }
		}


		/// <summary>
		/// Set by resizeList to the parent width minus padding, before column widths are
		/// subtracted.
		/// </summary>
		public static readonly DependencyProperty TotalWidthProperty = DependencyProperty.Register("TotalWidth", typeof(double), typeof(LanguageSheetMapView),
			new PropertyMetadata( 0.0 ) );

		public double TotalWidth
		{
			get { return (double) this.GetValue( LanguageSheetMapView.TotalWidthProperty ); }
			internal set { this.SetValue( LanguageSheetMapView.TotalWidthProperty, value ); }
		}



		/// <summary>
		/// Example: a parent 500 wide with 10+10 padding gives 500-25=475, and TotalWidth becomes
		/// 475; with other columns of 100 and 150, the last column gets 225.
		/// </summary>
		private void resizeList( ListView view )
		{
			// Auto size last column to fill remaining space

			GridView gridView = view.View as GridView;

			FrameworkElement control = VisualTreeHelper.GetParent( view ) as FrameworkElement;


			if ( control != null )
			{

				double padding = 0.0;
				if (control is Control)
				{
					padding += (control as Control).Padding.Left +
								(control as Control).Padding.Right;
				}

				// A fixed 5-pixel margin added to the parent's horizontal padding.
				padding += 5.0;

				double width = control.ActualWidth - padding;

				double total = width;


				// Subtracts every column except the last.
				for ( int i = 0; i < gridView.Columns.Count - 1; i++ )
				{
					width -= gridView.Columns[i].ActualWidth;
				}

				// If the other columns already use up the space, the last column keeps its current
				// width.
				if (width >= 0)
				{
					gridView.Columns[gridView.Columns.Count - 1].Width = width;
				}

				this.TotalWidth = total;
			}
		}



		public SyncedCollection<LanguageSheetMapViewModel> LanguageSheetMapCollection
		{
			get => (SyncedCollection<LanguageSheetMapViewModel>)this.GetValue( LanguageSheetMapView.LanguageSheetMapCollectionProperty);
			set => this.SetValue( LanguageSheetMapView.LanguageSheetMapCollectionProperty, value);
		}

		/// <summary>
		/// Adds a new empty model; nothing happens until dataContextChanged has built the
		/// collection.
		/// </summary>
		private void addLanguage_Click( object sender, RoutedEventArgs e )
		{
			if ( this.LanguageSheetMapCollection != null )
			{
				this.LanguageSheetMapCollection.Add(new LanguageSheetMap());
			}
		}
		private void deleteLanguageSheetMap_Click( object sender, RoutedEventArgs e )
		{

			if (this.LanguageSheetMapCollection != null)
			{

				FrameworkElement fe = e.OriginalSource as FrameworkElement;

				if (fe != null)
				{
					LanguageSheetMapViewModel vm = fe.DataContext as LanguageSheetMapViewModel;

					if (vm != null)
					{
						// Removes by the row's model, the same kind of object that Add receives.
						this.LanguageSheetMapCollection.Remove(vm.Model);
					}
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Acts only when DataContext is a Property whose value is an ObservableCollection of
		/// LanguageSheetMap; otherwise the earlier collection and DataSource stay as they were.
		/// </summary>
		private void dataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			Velmetix.Core.Property p = this.DataContext as Velmetix.Core.Property;

			if (p != null)
			{
				ObservableCollection<LanguageSheetMap> collection = p.Value as ObservableCollection<LanguageSheetMap>;
				if (collection != null)
				{
					this.DataSource = p.Owner as Cocktail.Model.Data.DataSource;
					this.undoContext = p.UndoContext;
					
					this.LanguageSheetMapCollection = new SyncedCollection<LanguageSheetMapViewModel>(collection, this.undoContext, o =>
					{
						LanguageSheetMap lsm = (o as LanguageSheetMap);
						if (lsm != null)
						{
							return new LanguageSheetMapViewModel(lsm, this.undoContext);
						}

						return null;
					});
				}
			}
		}

		public static readonly DependencyProperty LanguageSheetMapCollectionProperty = DependencyProperty.Register("LanguageSheetMapCollection", typeof(SyncedCollection<LanguageSheetMapViewModel>), typeof(LanguageSheetMapView), new PropertyMetadata( null ) );

		/// <summary>
		/// Wraps one LanguageSheetMap for binding and exposes it as Model, so the delete handler
		/// can remove the underlying model.
		/// </summary>
		public sealed class LanguageSheetMapViewModel : ViewModelBase
		{
			private LanguageSheetMap m;

			public LanguageSheetMapViewModel( LanguageSheetMap m, IUndoContext undoContext ) : base( m, undoContext )
			{
				Model = m;
			}

			public LanguageSheetMap Model
			{
				get { return m; }
				protected set { m = value; }
			}
		}
	}
}
