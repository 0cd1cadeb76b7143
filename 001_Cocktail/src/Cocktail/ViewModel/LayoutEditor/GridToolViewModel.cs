/*
 * Grid drawing tool: the rectangle-tool base supplies the drawn bounds, and CreateLayer turns them
 * plus the column count into a GridLayer. Init sets up the Shift+F7 shortcut, text and icon, and
 * builds the GridTool-backed property collection that the Columns accessor reads.
 */
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;


using Velmetix.Core;
using Velmetix.Core.Undo;


namespace Cocktail.ViewModel.LayoutEditor
{
    public class GridToolViewModel : RectangleToolViewModel
    {
        GridTool gridTool;
        #region Constructor
        public GridToolViewModel(LayoutViewModel layout)
            : base(layout)
        {
        }
        #endregion

        #region Initialization
        protected override void Init()
        {
            ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F7, System.Windows.Input.ModifierKeys.Shift, "\\");
            Name = "Grid";
            Description = "Creates a grid layer which has a number of columns.  Keyboard Shortcut: " + ShortcutKey.DisplayString;
            // Icon is null when the resource is missing or isn't a Geometry.
            Icon = System.Windows.Application.Current.Resources["GridToolPath"] as System.Windows.Media.Geometry;
            gridTool = new GridTool();
            // Columns is read through this collection, so it must exist before CreateLayer runs.
            Properties = new PropertyCollection(gridTool, UndoManager.NullContext);
        }
        #endregion

        #region Properties
        protected int Columns
        {
            // Unboxes the stored value as int; a value of any other type throws
            // InvalidCastException.
            get => (int)Properties["Columns"].Value;
            set => Properties["Columns"].Value = value;
        }  //  Columns
        #endregion

        #region CreateLayer
        protected override BaseRectangleLayer CreateLayer()
        {
            GridLayer layer = new GridLayer();
            layer.Left = Left;
            layer.Top = Top;
            layer.Width = Width;
            layer.Height = Height;
            layer.Columns = Columns;

            return layer;
        }  //  CreateLayer
        #endregion
    }  //  class GridToolViewModel
}  //  namespace
