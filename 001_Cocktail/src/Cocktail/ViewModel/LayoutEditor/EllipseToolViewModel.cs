/*
 * Ellipse drawing tool built on the rectangle-tool base, whose Left, Top, Width and Height give
 * the drawn bounds. Init sets the shortcut, name, description and icon, and creates an EllipseTool
 * holding the stroke and fill settings. CreateLayer copies the bounds and those settings into a
 * new EllipseLayer.
 */
using System.Windows.Media;

using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;



using Velmetix.Core;
using Velmetix.Core.Undo;


namespace Cocktail.ViewModel.LayoutEditor
{
    public class EllipseToolViewModel : RectangleToolViewModel
    {
        /// <summary>
        /// Holds the stroke thickness, stroke and fill the user picks; created in Init and read by
        /// CreateLayer.
        /// </summary>
        EllipseTool ellipseTool;

        #region Constructor
        public EllipseToolViewModel(LayoutViewModel layout)
            : base(layout)
        {
        }
        #endregion

        #region Initialization
        protected override void Init()
        {
            ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F3, System.Windows.Input.ModifierKeys.Shift, "'");
            Name = "Ellipse";
            Description = "Creates an ellipse on the layout.  Keyboard Shortcut: " + ShortcutKey.DisplayString;
            Icon = System.Windows.Application.Current.Resources["EllipseToolPath"] as System.Windows.Media.Geometry;
            ellipseTool = new EllipseTool();

            // The property grid edits ellipseTool under UndoManager.NullContext, not the layout's
            // undo context.
            Properties = new PropertyCollection(ellipseTool, UndoManager.NullContext);
        }
        #endregion

        #region CreateLayer
        protected override BaseRectangleLayer CreateLayer()
        {
            EllipseLayer layer = new EllipseLayer();
            layer.Left = Left;
            layer.Top = Top;
            layer.Width = Width;
            layer.Height = Height;
            layer.StrokeThickness = ellipseTool.StrokeThickness;

            // Each layer gets a Clone of the tool's stroke and fill brushes rather than the tool's
            // own BrushHolder instances.
            BrushHolder brushHolder = (BrushHolder)ellipseTool.Stroke.Brush.Clone();
            layer.Stroke = brushHolder;

            brushHolder = (BrushHolder)ellipseTool.Fill.Brush.Clone();
            layer.Fill = brushHolder;

            return layer;

        }

        #endregion
    }
}
