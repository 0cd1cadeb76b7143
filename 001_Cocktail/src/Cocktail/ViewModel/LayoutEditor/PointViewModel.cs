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
		
		/// <summary>
		/// The same model is handed to the base, which backs Properties.
		/// </summary>
		public PointViewModel(Cocktail.Model.Layers.ShapePoint model, Velmetix.Core.Undo.IUndoContext undoContext) : base(model, undoContext) {
			_model = model;
		}
		
		public Cocktail.Model.Layers.ShapePoint Model { get { return _model; } }
		// The point's values; they are edited through Properties under these names.
		public double X { get { return _model.X; } }
		public double Y { get { return _model.Y; } }
		public double InX { get { return _model.InX; } }
		public double InY { get { return _model.InY; } }
		public double OutX { get { return _model.OutX; } }
		public double OutY { get { return _model.OutY; } }
		public bool Smooth { get { return _model.Smooth; } }
		public override string DisplayName { get { return _displayName; } }
		public void SetDisplayName(string displayName) {
			// Notifying only on an actual change avoids redundant DisplayName updates for equal
			// strings.
			if (_displayName != displayName) {
				_displayName = displayName;
				OnPropertyChanged("DisplayName");
			}
		}
	}
}
