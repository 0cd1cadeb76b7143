/*
 * Tool for drawing QR code layers. Init sets the shortcut, label, icon and a QrCodeTool settings
 * model exposed through Properties; CreateLayer combines the rectangle drawn with the tool and
 * those settings into a new QrCodeLayer.
 */
namespace Cocktail.ViewModel.LayoutEditor {
	public class QrCodeToolViewModel : RectangleToolViewModel {
		public QrCodeToolViewModel(LayoutViewModel layout) : base(layout) {
		}
		
		protected override void Init() {
			// ShortcutKey is set first because Description below is built from its DisplayString.
			ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F6, System.Windows.Input.ModifierKeys.None, "OemComma");
			Name = "QR Code";
			Description = "Creates a QR Code.  Shortcut: " + ShortcutKey.DisplayString;
			Icon = System.Windows.Application.Current.Resources["QrCodeCreationIcon"] as System.Windows.Media.Geometry;
			
			_qrCodeTool = new Cocktail.Model.Tools.QrCodeTool();
			// Tool settings are edited through this collection with the undo manager's NullContext
			// instead of a layout's undo context.
			Properties = new Velmetix.Core.PropertyCollection(_qrCodeTool, Velmetix.Core.Undo.UndoManager.NullContext);
		}
		
		#region FIELDS
		
		private Cocktail.Model.Tools.QrCodeTool _qrCodeTool;
		
		#endregion FIELDS
		
		#region METHODS
		
		protected override Cocktail.Model.Layers.BaseRectangleLayer CreateLayer() {
			var qrCodeLayer = new Cocktail.Model.Layers.QrCodeLayer() {
				Left = Left,
				Top = Top,
				Width = Width,
				Height = Height,
				Stretch = _qrCodeTool.Stretch,
				StretchDirection = _qrCodeTool.StretchDirection,
				Data = _qrCodeTool.Data
			};
			// The layer gets the result of Clone rather than the tool's own holder objects; the
			// cast throws if Clone returns something that is not a BrushHolder.
			var foregroundClone = (Cocktail.Model.BrushModel.BrushHolder)_qrCodeTool.Foreground.Brush.Clone();
			qrCodeLayer.Foreground = foregroundClone;
			var backgroundClone = (Cocktail.Model.BrushModel.BrushHolder)_qrCodeTool.Background.Brush.Clone();
			qrCodeLayer.Background = backgroundClone;
			return qrCodeLayer;
		}
		
		#endregion METHODS
	}
}
