/*
 * Wraps a QR code layer model for the layout editor. The constructor gives it a rectangle
 * manipulator bound to the layer's Top, Left, Width, Height and Rotation property entries, and
 * wraps the model's foreground, background and opacity-mask brush design values in
 * BrushHolderViewModel children whose parent is this layer. Release tears those children down
 * before the base class.
 */
namespace Cocktail.ViewModel.LayoutEditor {
	public class QrCodeLayerViewModel : LayerViewModel {
		public QrCodeLayerViewModel(Cocktail.Model.Layers.QrCodeLayer layer, Velmetix.Core.Undo.IUndoContext undoContext, Velmetix.Core.ViewModelBase parent) : base(layer, undoContext, parent) {
			// ParentLayout is read after the base constructor has run, and the manipulator changes
			// the layer only through these five property entries.
			Manipulator = new global::Cocktail.ViewModel.LayoutEditor.RectangleManipulatorViewModel(this, ParentLayout) {
				TopProperty = Properties[Cocktail.Properties.Layout.TopProperty],
				LeftProperty = Properties[Cocktail.Properties.Layout.LeftProperty],
				WidthProperty = Properties[Cocktail.Properties.Layout.WidthProperty],
				HeightProperty = Properties[Cocktail.Properties.Layout.HeightProperty],
				RotationProperty = Properties[Cocktail.Properties.Layout.RotationProperty]
			};
			// The holders share the layer's undo context, so brush edits use the same context as
			// other edits to this layer.
			Foreground = new BrushHolderViewModel(layer.Foreground.DesignValue, undoContext, this);
			Background = new BrushHolderViewModel(layer.Background.DesignValue, undoContext, this);
			OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
		}
		
		#region FIELDS
		
		private BrushHolderViewModel _foreground;
		private BrushHolderViewModel _background;
		private BrushHolderViewModel _opacityMask;
		
		#endregion FIELDS
		
		#region PROPERTIES
		
		public BrushHolderViewModel Foreground {
			get { return _foreground; }
			set { _foreground = value; }
		}
		
		public BrushHolderViewModel Background {
			get { return _background; }
			set { _background = value; }
		}
		
		public BrushHolderViewModel OpacityMask {
			get { return _opacityMask; }
			set { _opacityMask = value; }
		}
		
		#endregion PROPERTIES
		
		#region METHODS
		
		/// <summary>
		/// Children are released, then their fields nulled, then base.Release; the fields hold
		/// holders only from construction until this call.
		/// </summary>
		public override void Release() {
			Foreground.Release();
			Background.Release();
			OpacityMask.Release();
			Foreground = null;
			Background = null;
			OpacityMask = null;
			base.Release();
		}
		
		#endregion METHODS
	}
}
