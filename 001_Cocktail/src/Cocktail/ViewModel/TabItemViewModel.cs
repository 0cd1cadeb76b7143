using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel
{
	/// <summary>
	/// Base of the documents the main window shows as tabs (layouts, sets, data sources, export profiles, macros, settings).
	/// </summary>
	public class TabItemViewModel : ViewModelBase
	{
		public TabItemViewModel(object model, IUndoContext undoContext) : base(model, undoContext)
		{
		}

		/// <summary>
		/// Gets the name shown on the tab.
		/// </summary>
		public virtual string Name
		{
			get { return base.DisplayName; }
		}

		public override string DisplayName
		{
			get { return Name; }
		}

		public override bool IsSelected
		{
			get { return m_isSelected; }
			set
			{
				m_isSelected = value;
				if (m_isSelected)
				{
					OnSelected();
				}
				OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// Called when the document gets selected; makes it the selected item of the session.
		/// </summary>
		protected virtual void OnSelected()
		{
			Globals.Instance.SelectedItem = this;
		}

		/// <summary>
		/// Saves the document to its file, asking for a file when there is none or when saveAs is set.
		/// </summary>
		/// <returns><c>true</c> if the document was saved.</returns>
		public virtual bool Save(bool saveAs = false)
		{
			return false;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
