namespace App.Views
{
	using Cocktail.Model;
	using Velmetix.Core;
	using Velmetix.Core.Undo;

	/// <summary>
	/// One entry of a data link's value map in the value-map editor: a column value and the value it maps to
	/// </summary>
	public sealed class ValueMapViewModel : ViewModelBase
	{
		public ValueMapViewModel(ValueMap model, IUndoContext undoContext) : base(model, undoContext)
		{
			Model = model;
		}

		public ValueMap Model { get; private set; }
	}
}
