/*
 * Group drawing tool: it takes the drawn bounds from the rectangle-tool base and makes a
 * GroupLayer from them in CreateLayer. Init sets the F7 shortcut, text and icon, and builds a
 * GroupTool-backed property collection.
 */
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;



using Velmetix.Core;
using Velmetix.Core.Undo;


namespace Cocktail.ViewModel.LayoutEditor
{
    public class GroupToolViewModel : RectangleToolViewModel
    {
        GroupTool groupTool;

        #region Constructor
        public GroupToolViewModel(LayoutViewModel layout)
            : base(layout)
        {
        }
        #endregion

        #region Initialization
        protected override void Init()
        {
            ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F7, System.Windows.Input.ModifierKeys.None, "\\");
            Name = "Group";
            Description = "Creates a group layer which can contain multiple layers.  Keyboard Shortcut: " + ShortcutKey.DisplayString;
            Icon = System.Windows.Application.Current.Resources["GroupToolPath"] as System.Windows.Media.Geometry;
            groupTool = new GroupTool();

            Properties = new PropertyCollection(groupTool, UndoManager.NullContext);
        }
        #endregion

        #region CreateLayer
        protected override BaseRectangleLayer CreateLayer()
        {
            GroupLayer layer = new GroupLayer();
            layer.Left = Left;
            layer.Top = Top;
            layer.Width = Width;
            layer.Height = Height;
            // Natural size starts equal to the drawn size, so GroupLayerViewModel's fit gives a
            // scale of 1 until the layer is resized. For example, a 200×100 group with Stretch
            // Fill later resized to 400×100 gets ContentScaleX 2.
            layer.NaturalWidth = Width;
            layer.NaturalHeight = Height;

            return layer;
        }

        #endregion
    }
}
