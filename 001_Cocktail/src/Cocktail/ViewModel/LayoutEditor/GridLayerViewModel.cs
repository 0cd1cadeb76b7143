/*
 * Wraps a GridLayer for the editor and exposes its background and opacity-mask brushes as
 * BrushHolderViewModel children that share the layer's undo context.
 */
using Cocktail.Model.Layers;

using Velmetix.Core;
using Velmetix.Core.Undo;


namespace Cocktail.ViewModel.LayoutEditor
{
    public class GridLayerViewModel : BaseGroupLayerViewModel
    {
        BrushHolderViewModel background;

        BrushHolderViewModel opacityMask;

        public GridLayerViewModel(GridLayer layer, IUndoContext undoContext, ViewModelBase parent)
            : base(layer, undoContext, parent)
        {
            // Both wrap the design-time brush value, with this view model as their parent.
            Background      = new BrushHolderViewModel(layer.Background.DesignValue, undoContext, this);
            OpacityMask     = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
        }

        public BrushHolderViewModel Background { get => background; set => background = value; }
        public BrushHolderViewModel OpacityMask { get => opacityMask; set => opacityMask = value; }

        #region IDispose
        /// <summary>
        /// Releases both brush view models, drops the references, then runs the base release; the
        /// two properties are null afterwards.
        /// </summary>
        public override void Release()
        {   
            Background.Release();
            
            OpacityMask.Release();
            
            Background = null;
            OpacityMask = null;
            base.Release();
        }
        #endregion
    }
}
