/*
 * Base for selectable view models: setting IsSelected to true makes the item the global selection
 * before the flag is stored, while setting it to false leaves that global untouched.
 */
using System;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel
{
	public abstract class SelectableItemViewModel : ViewModelBase
	{
		public SelectableItemViewModel()
		{
		}

		public SelectableItemViewModel(Object model, IUndoContext context) : base(model, context)
		{
		}

		public override bool IsSelected
		{
			get => m_isSelected;
			set
			{
				if (value)
				{
					Globals.Instance.SelectedItem = this;
				}
				m_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
	}
}
