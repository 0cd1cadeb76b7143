using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cocktail.Model;
using Velmetix.Core.Undo;

namespace Cocktail.View
{
	/// <summary>
	/// A UI component with a collection editor.
	/// </summary>
	public partial class StringCollectionEditor : UserControl
	{
		#region StringWrapperViewModel
		/// <summary>
		/// A view model for a single item in a string collection for list boxes and combo boxes
		/// </summary>
		public class StringWrapperViewModel : ViewModelBase
		{
			/// <summary>
			/// The data model
			/// </summary>
			private StringWrapper model;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="model">The data model</param>
			/// <param name="undoContext">The undo context</param>
			public StringWrapperViewModel(StringWrapper model, IUndoContext undoContext) : base(model, undoContext)
			{
				Model = model;
			}

			/// <summary>
			/// The data model
			/// </summary>
			public StringWrapper Model
			{
				get { return model; }
				protected set
				{
					model = value;
				}
			}
		}
		#endregion

		#region Fields
		private IUndoContext undoContext;
		#endregion
		#region Dependency properties
		/// <summary>
		/// Null by default, and the Add and Remove buttons do nothing until OnPropertyValueChanged
		/// finds an ObservableCollection&lt;StringWrapper&gt; and fills this property.
		/// </summary>
		public static readonly DependencyProperty StringWrapperCollectionProperty = DependencyProperty.Register(
		   "StringWrapperCollection",
				  typeof(SyncedCollection<StringWrapperViewModel>),
				  typeof(StringCollectionEditor),
				  new PropertyMetadata(null)
				);

		public SyncedCollection<StringWrapperViewModel> StringWrapperCollection
		{
			get { return (SyncedCollection<StringWrapperViewModel>)GetValue(StringWrapperCollectionProperty); }
			set { SetValue(StringWrapperCollectionProperty, value); }
		}
		#endregion
		#region Constructors
		public StringCollectionEditor()
		{
			InitializeComponent();
		}
		#endregion
		#region Methods
		/// <summary>
		/// Add button. Adds an empty string entry
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAddButton_Click(object sender, RoutedEventArgs e)
		{
			if (StringWrapperCollection != null)
			{
				// The collection is handed a model, not a view model.
				StringWrapperCollection.Add(new StringWrapper());
			}
		}

		/// <summary>
		/// Remove button. Removes a string entry
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRemoveButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (StringWrapperCollection != null)
			{

				// The pressed button's DataContext identifies the row it belongs to, so removal
				// needs no selection.
				if (e.OriginalSource is System.Windows.FrameworkElement senderElement)
				{
					if (senderElement.DataContext is StringWrapperViewModel viewModel)
					{
						// Removal is by model, matching how Add passes models.
						StringWrapperCollection.Remove(viewModel.Model);
					}
				}
			}

			e.Handled = true; // we handled this event here so it doesn't bubble up to the ListView
		}
		/// <summary>
		/// Property value changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPropertyValueChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Property property = DataContext as Property;

			// Set up any lists for combo boxes
			if (property != null)
			{
				var details = property.Value as ObservableCollection<StringWrapper>;

				if (details != null)
				{
					// The factory below reads this field when it runs, not when it is created, so
					// a later DataContext change affects view models built after it.
					undoContext = property.UndoContext;
					// A new collection is built on every value change, and the factory returns
					// null for any item that is not a StringWrapper.
					StringWrapperCollection = new SyncedCollection<StringWrapperViewModel>(details, undoContext, delegate (object model)
					{
						StringWrapper data = model as StringWrapper;
						if (data != null)
						{
							return new StringWrapperViewModel(data, undoContext);
						}
						return null;
					});
				}
			}
		}
		#endregion
	}
}
