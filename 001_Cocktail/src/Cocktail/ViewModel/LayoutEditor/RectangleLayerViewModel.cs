/*
 * Wraps a rectangle layer model for the layout editor. The constructor gives it a rectangle
 * manipulator bound to the layer's Top, Left, Width, Height and Rotation property entries, and
 * wraps the model's fill, stroke and opacity-mask brush design values in BrushHolderViewModel
 * children whose parent is this layer. Release tears those children down before the base class.
 */
namespace Cocktail.ViewModel.LayoutEditor {
	public class RectangleLayerViewModel : LayerViewModel {
		public RectangleLayerViewModel(Cocktail.Model.Layers.RectangleLayer layer, Velmetix.Core.Undo.IUndoContext undoContext, Velmetix.Core.ViewModelBase parent) : base(layer, undoContext, parent) {
			// ParentLayout is read after the base constructor has run; the manipulator changes the
			// layer only through these five property entries.
			Manipulator = new global::Cocktail.ViewModel.LayoutEditor.RectangleManipulatorViewModel(this, ParentLayout) {
				TopProperty = Properties[Cocktail.Properties.Layout.TopProperty],
				LeftProperty = Properties[Cocktail.Properties.Layout.LeftProperty],
				WidthProperty = Properties[Cocktail.Properties.Layout.WidthProperty],
				HeightProperty = Properties[Cocktail.Properties.Layout.HeightProperty],
				RotationProperty = Properties[Cocktail.Properties.Layout.RotationProperty]
			};
			// Every holder shares the layer's undo context, so brush edits use the same context as
			// other edits to this layer.
			Fill = new BrushHolderViewModel(layer.Fill.DesignValue, undoContext, this);
			Stroke = new BrushHolderViewModel(layer.Stroke.DesignValue, undoContext, this);
			OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
		}
		
		#region FIELDS
		
		private BrushHolderViewModel _fill;
		private BrushHolderViewModel _stroke;
		private BrushHolderViewModel _opacityMask;
		
		#endregion FIELDS
		
		#region PROPERTIES
		
		public BrushHolderViewModel Fill {
			get { return _fill; }
			set { _fill = value; }
		}
		
		public BrushHolderViewModel Stroke {
			get { return _stroke; }
			set { _stroke = value; }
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
			Fill.Release();
			Stroke.Release();
			OpacityMask.Release();
			Fill = null;
			Stroke = null;
			OpacityMask = null;
			base.Release();
		}
		
		#endregion METHODS
	}
}
