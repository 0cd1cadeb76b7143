/*
 * Wraps a group layer model for editing. The constructor builds brush view models from the layer's
 * background and opacity mask design values; each shares the undo context and has this view model
 * as its parent. Release tears them down before the base release runs.
 */
namespace App.Views
{
    using Cocktail.Model.Layers;
    using Velmetix.Core;
    using Velmetix.Core.Undo;

    public sealed class GroupLayerViewModel : ChildLayerGroup
    {
        private BrushPropertyViewModel background;
        private BrushPropertyViewModel opacityMask;

        public GroupLayerViewModel(GroupLayer layer, IUndoContext undoContext, ViewModelBase parent) :
            base(layer, undoContext, parent)
        {
            Background = new BrushPropertyViewModel(layer.Background.DesignValue, undoContext, this);
            OpacityMask = new BrushPropertyViewModel(layer.OpacityMask.DesignValue, undoContext, this);
        }

        public BrushPropertyViewModel Background
        {
            get { return background; }
            set { background = value; }
        }

        public BrushPropertyViewModel OpacityMask
        {
            get { return opacityMask; }
            set { opacityMask = value; }
        }

        /// <summary>
        /// Each brush view model is released and then cleared before base.Release, so afterwards
        /// Background and OpacityMask are null.
        /// </summary>
        public override void Release()
        {
            Background.Release();
            OpacityMask.Release();
            this.Background = null;
            this.OpacityMask = null;
            base.Release();
        }
    }
}
