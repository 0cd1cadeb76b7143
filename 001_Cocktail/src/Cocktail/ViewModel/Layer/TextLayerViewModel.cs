/*
 * Wraps a text layer model for editing. The constructor attaches a bounds-drag manipulator tied to
 * the parent layout and builds brush view models for the background, foreground and opacity mask
 * design values, all sharing the undo context. Release tears these brushes down before the base
 * release.
 */
namespace App.Views
{
    using Cocktail.Model.Layers;
    using Velmetix.Core;
    using Velmetix.Core.Undo;

    public sealed class TextLayerViewModel : LayerViewModel
    {
        private BrushPropertyViewModel background;
        private BrushPropertyViewModel foreground;
        private BrushPropertyViewModel opacityMask;

        public TextLayerViewModel(TextLayer layer, IUndoContext undoContext, ViewModelBase parent) :
            base(layer, undoContext, parent)
        {
            // The manipulator receives five entries from Properties, looked up by key, as its top,
            // left, width, height and rotation properties, and drag edits go through those
            // property objects.
            Manipulator = new BoundsDragManipulator(this, this.ParentLayout)
            {
                TopProperty = Properties[ResourceStrings.Lookup(66532080)],
                LeftProperty = Properties[ResourceStrings.Lookup(66532094)],
                WidthProperty = Properties[ResourceStrings.Lookup(66527029)],
                HeightProperty = Properties[ResourceStrings.Lookup(66527009)],
                RotationProperty = Properties[ResourceStrings.Lookup(66532069)]
            };
            Background = new BrushPropertyViewModel(layer.Background.DesignValue, undoContext, this);
            Foreground = new BrushPropertyViewModel(layer.Foreground.DesignValue, undoContext, this);
            OpacityMask = new BrushPropertyViewModel(layer.OpacityMask.DesignValue, undoContext, this);
        }

        /// <summary>
        /// Releases the three brush view models and nulls them before base.Release, so afterwards
        /// all three brush properties are null.
        /// </summary>
        public override void Release()
        {
            Background.Release();
            Foreground.Release();
            OpacityMask.Release();
            this.Background = null;
            this.Foreground = null;
            this.OpacityMask = null;
            base.Release();
        }

        public BrushPropertyViewModel Background
        {
            get { return background; }
            set { background = value; }
        }

        public BrushPropertyViewModel Foreground
        {
            get { return foreground; }
            set { foreground = value; }
        }

        public BrushPropertyViewModel OpacityMask
        {
            get { return opacityMask; }
            set { opacityMask = value; }
        }
    }
}
