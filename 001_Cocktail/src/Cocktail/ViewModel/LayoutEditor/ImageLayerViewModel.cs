/*
 * Wraps an ImageLayer for the editor: a rectangle manipulator handles its position, size and
 * rotation, and its opacity mask is exposed as a BrushHolderViewModel.
 */
using Cocktail.Model.Layers;

using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor
{   public class ImageLayerViewModel : LayerViewModel
    {
        BrushHolderViewModel opacityMask;

        public ImageLayerViewModel(ImageLayer layer, IUndoContext undoContext, ViewModelBase parent)
            : base(layer, undoContext, parent)
        {
            // The manipulator is handed these five entries of this view model's Properties.
            Manipulator = new RectangleManipulatorViewModel(this, ParentLayout)
            {
                TopProperty = Properties["Top"],
                LeftProperty = Properties["Left"],
                WidthProperty = Properties["Width"],
                HeightProperty = Properties["Height"],
                RotationProperty = Properties["Rotation"]
            };
            OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
        }

        #region IDispose
        /// <summary>
        /// Releases the mask's view model before the base release and leaves OpacityMask null.
        /// </summary>
        public override void Release()
        {
            OpacityMask.Release();
            OpacityMask = null;
            base.Release();
        }
        #endregion

        public BrushHolderViewModel OpacityMask { get => opacityMask; set => opacityMask = value; }
    }
}
