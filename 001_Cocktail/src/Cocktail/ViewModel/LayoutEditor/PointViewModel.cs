namespace Cocktail.ViewModel.LayoutEditor {
	/// <summary>
	/// View model for a single ShapePoint of a shape layer.
	/// </summary>
	public class PointViewModel : Velmetix.Core.ViewModelBase {
		private Cocktail.Model.Layers.ShapePoint _model;
		/// <summary>
		/// Label shown for the point. It lives on the view model rather than on
		/// the ShapePoint, so it is not part of the shape model.
		/// </summary>
		private string _displayName;
		
		public PointViewModel(Cocktail.Model.Layers.ShapePoint model, Velmetix.Core.Undo.IUndoContext undoContext) : base(model, undoContext) {
			_model = model;
		}
		
		public Cocktail.Model.Layers.ShapePoint Model { get { return _model; } }
		public override string DisplayName { get { return _displayName; } }
		public void SetDisplayName(string displayName) {
			if (_displayName != displayName) {
				_displayName = displayName;
				OnPropertyChanged("DisplayName");
			}
		}
	}
}
