/*
 * A WPF user control for reordering the items of a set, either by move-up and move-down commands
 * or by drag and drop. It also raises, lowers or resets an integer "Zoom$sys" property on items
 * through commands. Command handlers read the SetEditorViewModel from DataContext and the selected
 * DataSourceElementViewModel from listBox. Batch edits and drag moves are wrapped in UndoContext
 * atomic operations. A drag runs in this order: ContentControl_MouseMove records dataItem and sets
 * InDragDrop, SetItemElement_DragOver records dropItem, then SetItem_Drop or SetList_Drop moves
 * the model, clears the flags and hides the main window's adorner.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Velmetix;
using Velmetix.Controls;
using Velmetix.Core;
using Velmetix.Core.Undo;
using Cocktail.Model;
using Cocktail.Model.Data;

namespace App.Views
{
	public sealed partial class ItemSetView : UserControl
	{

		#region Private Fields

		/// <summary>
		/// Set to true by items_CollectionChanged whenever the items control's collection changes.
		/// </summary>
		private bool reflow = false;
		private int scrollIndex = -1;
		private int scrollMaxIndex = -1;

		#endregion Private Fields

		#region Public Constructors

		public ItemSetView()
		{
			// Must run before the subscription below, because itemsControl only exists after
			// InitializeComponent.
			this.InitializeComponent();

			((INotifyCollectionChanged) this.itemsControl.Items).CollectionChanged += this.items_CollectionChanged;
		}
		#endregion Public Constructors

		/// <summary>
		/// Registered with a default of 1.0.
		/// </summary>
		public static readonly DependencyProperty ThumbnailZoomProperty = DependencyProperty.Register("ThumbnailZoom", typeof(double), typeof(ItemSetView),
			new PropertyMetadata(1.0));

		public double ThumbnailZoom
		{
			get { return (double)this.GetValue(ItemSetView.ThumbnailZoomProperty); }
			set { this.SetValue(ItemSetView.ThumbnailZoomProperty, value); }
		}

		#region Private Methods

		private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			reflow = true;
		}

		/// <summary>
		/// Always enabled; the Executed handler skips elements whose DataContext is not a
		/// DataSourceElementViewModel.
		/// </summary>
		private void this_EditSetItemCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Finds the target item through the DataContext of the element that raised the command and
		/// adds one to its "Zoom$sys" value, which is unboxed as int and so must hold an int.
		/// </summary>
		private void this_EditSetItemExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			FrameworkElement el = e.OriginalSource as FrameworkElement;

			if (el != null)
			{
				DataSourceElementViewModel item = el.DataContext as DataSourceElementViewModel;

				if (item != null)
				{
					item.Properties[ "Zoom$sys" ].Value = ((int) item.Properties[ "Zoom$sys"].Value) + 1;
				}
			}
		}

		/// <summary>
		/// Enabled only when the filtered library has items; with no SetEditorViewModel, CanExecute
		/// stays at its default of false.
		/// </summary>
		private void this_EditSetItemsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{

			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				e.CanExecute = ds.FilteredLibraryItems.Count > 0;
			}
		}

		private void this_EditSetItemsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				// Opening one atomic operation lets a single undo revert every increment together.
				ds.UndoContext.StartAtomicOperation();

				// Items are copied into a list first, so the loop walks a fixed list even if the
				// increments change FilteredLibraryItems.
				List<DataSourceElementViewModel> list = new List<DataSourceElementViewModel>();

				foreach (DataSourceElementViewModel vm in ds.FilteredLibraryItems)
				{
					list.Add(vm);
				}

				foreach (DataSourceElementViewModel item in list)
				{
					item.Properties[ "Zoom$sys" ].Value = ((int) item.Properties[ "Zoom$sys" ].Value) + 1;
				}

				ds.UndoContext.EndAtomicOperation();
			}
		}

		/// <summary>
		/// Enabled only while the value is above zero, so the decrement never goes negative: 1
		/// becomes 0, and then the command disables.
		/// </summary>
		private void this_EditSetItemZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{

			FrameworkElement el = e.OriginalSource as FrameworkElement;

			if (el != null)
			{
				DataSourceElementViewModel item = el.DataContext as DataSourceElementViewModel;

				if (item != null)
				{
					e.CanExecute = (int) item.Properties[ "Zoom$sys" ].Value > 0;
				}
			}
		}

		private void this_EditSetItemZoomExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			FrameworkElement el = e.OriginalSource as FrameworkElement;

			if (el != null)
			{
				DataSourceElementViewModel item = el.DataContext as DataSourceElementViewModel;

				if (item != null)
				{
					item.Properties[ "Zoom$sys" ].Value = (int) item.Properties[ "Zoom$sys"].Value - 1;
				}
			}
		}

		/// <summary>
		/// Enabled only for a selected item that is not last in SetItems; with 4 items, indexes 0
		/// to 2 qualify.
		/// </summary>
		private void this_MoveSetItemDownCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				DataSourceElementViewModel item = this.listBox.SelectedItem as DataSourceElementViewModel;

				if (item != null)
				{
					e.CanExecute = ds.SetItems.IndexOf(item.Model) < ds.SetItems.Count - 1 ;
				}
				else
				{
					e.CanExecute = false;
				}
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void this_MoveSetItemDownExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				DataSourceElementViewModel item = this.listBox.SelectedItem as DataSourceElementViewModel;

				if (item != null)
				{
					int index = ds.SetItems.IndexOf(item.Model);
					// CanExecute keeps index+1 in range, e.g. index 2 of 4 moves to 3.
					ds.SetItems.Move(index, index+1, typeof(SetElement));
				}
			}

			// Handled is set even without a SetEditorViewModel, so the routed command stops here.
			e.Handled = true;
		}

		/// <summary>
		/// Enabled only for a selected item that is not first, so index-1 in the Executed handler
		/// is never below 0.
		/// </summary>
		private void this_MoveSetItemUpCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				DataSourceElementViewModel item = this.listBox.SelectedItem as DataSourceElementViewModel;

				if (item != null)
				{
					e.CanExecute = ds.SetItems.IndexOf(item.Model) > 0;
				}
				else
				{
					e.CanExecute = false;
				}
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void this_MoveSetItemUpExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				DataSourceElementViewModel item = this.listBox.SelectedItem as DataSourceElementViewModel;

				if (item != null)
				{
					int index = ds.SetItems.IndexOf(item.Model);
					ds.SetItems.Move(index, index-1, typeof(SetElement));
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Enabled when the set has at least one item.
		/// </summary>
		private void this_RemoveZoomsFromSetCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				e.CanExecute = ds.SetItems.Count > 0;
			}
			else
			{
				e.CanExecute = false;
			}
		}

		private void this_RemoveZoomsFromSetExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				// All resets to 0 form one atomic undo step.
				ds.UndoContext.StartAtomicOperation();

				foreach (DataSourceElementViewModel vm in new List<DataSourceElementViewModel>(ds.SetItems))
				{
					vm.Properties[ "Zoom$sys" ].Value = 0;
				}

				ds.UndoContext.EndAtomicOperation();
			}

			e.Handled = true;
			return;
		}

		/// <summary>
		/// Handles a drop onto a set item. Drag state and the adorner are cleared first, so they
		/// are reset even when nothing moves.
		/// </summary>
		private void SetItem_Drop(object sender, DragEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				this.InDragDrop = false;

				if (this.dataItem != null)
				{
					this.dataItem.IsInDragAndDrop = false;
				}

				if (this.dropItem != null)
				{
					this.dropItem.IsDragOver = false;
				}

				((MainWindow2) Application.Current.MainWindow).HideAdorner();



				// Do nothing if drag source is drag target
				if (this.dataItem == null || this.dataItem == this.dropItem)
				{
					e.Handled = true;
					return;
				}


				// The remove and the insert form one undo step, so undoing restores the original
				// order at once.
				this.dataItem.UndoContext.StartAtomicOperation();

				e.Effects = DragDropEffects.Move;

				// Remove item from list
				ds.SetItems.Remove(this.dataItem.Model);

				// The target's index is read after the removal, so the dragged item lands just
				// before the target: in A,B,C,D, dragging A onto C gives B,A,C,D and dragging D
				// onto B gives A,D,B,C.
				int insertPosition;
				if (this.dropItem == null)
				{
					// With no recorded target, the item is appended at the end.
					insertPosition = ds.SetItems.Count;
				}
				else
				{
					insertPosition = ds.SetItems.IndexOf(this.dropItem.Model);
				}

				// Insert it in new position
				ds.SetItems.Insert(insertPosition, this.dataItem.Model);

				this.dataItem.UndoContext.EndAtomicOperation();

				if (this.dropItem != null)
				{
					this.dropItem = null;
				}
			}

			e.Handled = true;
			return;

		}

		/// <summary>
		/// Handles a drop on the list outside any item; the dragged model is removed and added
		/// again, so it ends up last.
		/// </summary>
		private void SetList_Drop(object sender, DragEventArgs e)
		{
			SetEditorViewModel ds = this.DataContext as SetEditorViewModel;

			if (ds != null)
			{
				this.InDragDrop = false;

				if (this.dataItem != null)
				{
					this.dataItem.IsInDragAndDrop = false;
				}

				if (this.dropItem != null)
				{
					this.dropItem.IsDragOver = false;
					// dropItem is cleared because this drop does not use a target.
					this.dropItem = null;
				}

				((MainWindow2) Application.Current.MainWindow).HideAdorner();

				if (this.dataItem == null)
				{
					e.Handled = true;
					return;
				}

				this.dataItem.UndoContext.StartAtomicOperation();

				e.Effects = DragDropEffects.Move;

				// Remove item from list
				ds.SetItems.Remove(this.dataItem.Model);

				ds.SetItems.Add(this.dataItem.Model);
				this.dataItem.UndoContext.EndAtomicOperation();

			}

			e.Handled = true;
			return;
		}

		/// <summary>
		/// Last item entered by a drag carrying "SetElement" data; set by SetItemElement_DragOver
		/// and used as the insert target by SetItem_Drop.
		/// </summary>
		private DataSourceElementViewModel dropItem;
		/// <summary>
		/// The view model being dragged, recorded when ContentControl_MouseMove starts a drag.
		/// </summary>
		private DataSourceElementViewModel dataItem;

		/// <summary>
		/// True from the start of a drag until a drop handler or a cancelled DoDragDrop clears it;
		/// ContentControl_MouseMove ignores movement while it is set.
		/// </summary>
		public static readonly DependencyProperty InDragDropProperty = DependencyProperty.Register( "InDragDrop", typeof( bool ), typeof( ItemSetView ), new PropertyMetadata( false ) );

		public bool InDragDrop
		{
			get { return (bool) this.GetValue( ItemSetView.InDragDropProperty ); }
			set { this.SetValue( ItemSetView.InDragDropProperty, value ); }
		}

		private void SetItemElement_DragOver(object sender, DragEventArgs e)
		{
			// Only drags started by this view carry the "SetElement" format, so other drags
			// neither highlight items nor change dropItem.
			if ( e.Data.GetDataPresent( "SetElement" ) )
			{
				FrameworkElement element = sender as FrameworkElement;

				if ( element != null )
				{
					DataSourceElementViewModel thisItem = element.DataContext as DataSourceElementViewModel;
					if ( thisItem != null )
					{
						thisItem.IsDragOver = true;
						this.dropItem = thisItem;
					}
				}
			}


			e.Handled = true;
		}

		/// <summary>
		/// Removes the highlight but leaves dropItem, so the last item entered still counts as the
		/// target.
		/// </summary>
		private void SetItemElement_DragLeave(object sender, DragEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;

			if ( element != null )
			{
				DataSourceElementViewModel thisItem = element.DataContext as DataSourceElementViewModel;
				if ( thisItem != null )
				{
					thisItem.IsDragOver = false;
				}
			}

			e.Handled = true;
		}

		private void ContentControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (!InDragDrop)
			{
				base.OnMouseMove(e);

				if (e.LeftButton == MouseButtonState.Pressed)
				{
					DataSourceElementViewModel item = this.listBox.SelectedItem as DataSourceElementViewModel;
					if (item != null)
					{
						// A drag starts only when the pointer is over the selected item's own
						// element.
						if (sender is FrameworkElement && ((FrameworkElement) sender).DataContext != this.listBox.SelectedItem)
							return;

						DataObject data = new DataObject();
						// The "SetElement" format is what SetItemElement_DragOver checks for; the
						// drop handlers use dataItem, not this payload.
						data.SetData("SetElement", data);

						// State is set before DoDragDrop because that call blocks while the drop
						// handlers run and read dataItem.
						item.IsInDragAndDrop = true;
						dataItem = item;
						this.InDragDrop = true;

						DataTemplate dragTemplate = this.Resources["LibraryListItemTemplatePlus"] as DataTemplate;

						if (dragTemplate != null)
						{
							((MainWindow2) Application.Current.MainWindow).ShowAdorner(item, dragTemplate);
						}

						// A result of None means the drag was cancelled or refused, so the flags,
						// adorner and highlight are reset here instead.
						if (DragDrop.DoDragDrop(this, data, DragDropEffects.Move) == DragDropEffects.None)
						{
							this.InDragDrop = false;
							((MainWindow2) Application.Current.MainWindow).HideAdorner();

							if (this.dropItem != null)
							{
								this.dropItem.IsDragOver = false;
								this.dropItem = null;
							}

							item.IsInDragAndDrop = false;
						}
					}
				}
			}
			e.Handled = true;
		}


		#endregion Private Methods
	}
}
