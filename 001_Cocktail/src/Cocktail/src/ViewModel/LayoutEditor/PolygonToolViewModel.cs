/*
 * Tool for drawing polygon layers. Init sets the shortcut, label, icon and a PolygonTool settings
 * model exposed through Properties, and CreateLayer combines the rectangle drawn with the tool and
 * those settings into a new PolygonLayer.
 */
namespace Cocktail.ViewModel.LayoutEditor {
	public class PolygonToolViewModel : RectangleToolViewModel {
		public PolygonToolViewModel(LayoutViewModel layout) : base(layout) {
		}
		
		protected override void Init() {
			// ShortcutKey must be set before Description, which is built from its DisplayString.
			ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F4, System.Windows.Input.ModifierKeys.None, "OemTilde");
			Name = "Polygon";
			Description = "Creates a polygon.  Shortcut: " + ShortcutKey.DisplayString;
			Icon = System.Windows.Application.Current.Resources["PolygonCreationIcon"] as System.Windows.Media.Geometry;
			
			_polygonTool = new Cocktail.Model.Tools.PolygonTool();
			// Settings are edited with the undo manager's NullContext instead of a layout's undo
			// context.
			Properties = new Velmetix.Core.PropertyCollection(_polygonTool, Velmetix.Core.Undo.UndoManager.NullContext);
		}
		
		#region FIELDS
		
		private Cocktail.Model.Tools.PolygonTool _polygonTool;
		
		#endregion FIELDS
		
		#region METHODS
		
		protected override Cocktail.Model.Layers.BaseRectangleLayer CreateLayer() {
			var polygonLayer = new Cocktail.Model.Layers.PolygonLayer() {
				Left = Left,
				Top = Top,
				Width = Width,
				Height = Height,
				Sides = _polygonTool.Sides,
				StrokeThickness = _polygonTool.StrokeThickness
			};
			// Clone results are cast back to BrushHolder, so the new layer never holds the tool's
			// own holder objects.
			var strokeClone = (Cocktail.Model.BrushModel.BrushHolder)_polygonTool.Stroke.Brush.Clone();
			polygonLayer.Stroke = strokeClone;
			var fillClone = (Cocktail.Model.BrushModel.BrushHolder)_polygonTool.Fill.Brush.Clone();
			polygonLayer.Fill = fillClone;
			return polygonLayer;
		}
		
		#endregion METHODS
	}
}
