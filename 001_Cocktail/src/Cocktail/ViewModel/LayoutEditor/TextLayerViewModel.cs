/*
 * Wraps a text layer model for the layout editor. The constructor binds a rectangle manipulator's
 * top, left, width, height and rotation slots to entries of this layer's property collection. It
 * also wraps the model's background, foreground and opacity-mask brushes in brush holders that
 * share the layer's undo context. Release tears these down before the base class does.
 */
namespace Cocktail.ViewModel.LayoutEditor
{
    public class TextLayerViewModel : LayerViewModel
    {
        private BrushHolderViewModel background;
        private BrushHolderViewModel foreground;
        private BrushHolderViewModel opacityMask;

        public TextLayerViewModel(Cocktail.Model.Layers.TextLayer layer, Velmetix.Core.Undo.IUndoContext undoContext, Velmetix.Core.ViewModelBase parent)
            : base(layer, undoContext, parent)
        {
            // The manipulator is given entries from this layer's own property collection, looked
            // up by resource-name keys, so its edits land on those properties.
            Manipulator = new RectangleManipulatorViewModel(this, ParentLayout)
            {
                TopProperty = Properties[Cocktail.Core.Resources._n],
                LeftProperty = Properties[Cocktail.Core.Resources._o],
                WidthProperty = Properties[Cocktail.Core.Resources._p],
                HeightProperty = Properties[Cocktail.Core.Resources._q],
                RotationProperty = Properties[Cocktail.Core.Resources._s]
            };
            // Each holder wraps the design value of the matching model brush and uses this view
            // model as its parent.
            Background = new BrushHolderViewModel(layer.Background.DesignValue, undoContext, this);
            Foreground = new BrushHolderViewModel(layer.Foreground.DesignValue, undoContext, this);
            OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
        }

        public override void Release()
        {
            // The holders are released before their references are cleared, and all three are done
            // before base.Release runs.
            Background.Release();
            Foreground.Release();
            OpacityMask.Release();
            Background = null;
            Foreground = null;
            OpacityMask = null;
            base.Release();
        }

        public BrushHolderViewModel Background { get => background; set => background = value; }

        public BrushHolderViewModel Foreground { get => foreground; set => foreground = value; }

        public BrushHolderViewModel OpacityMask { get => opacityMask; set => opacityMask = value; }
    }
}
