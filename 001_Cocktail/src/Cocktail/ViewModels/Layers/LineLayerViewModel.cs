/*
 * View model for a line layer. It gives the layer a drag handler bound to the layer's X1, Y1, X2
 * and Y2 property entries, and a brush view model for its stroke, built from the stroke's design
 * value. Release frees the stroke view model and clears the reference before the base layer is
 * released.
 */
using Cocktail.Model.Layers;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed class LineLayerViewModel : LayerViewModel
    {
        private BrushPropertyViewModel stroke;

        public LineLayerViewModel(
            LineLayer model,
            IUndoContext undoContext,
            ViewModelBase parent
        ) : base(model, undoContext, parent) {
            this.Manipulator = new LineDragHandler(this, this.ParentLayout)
            {
                X1Property = this.Properties["X1"],
                Y1Property = this.Properties["Y1"],
                X2Property = this.Properties["X2"],
                Y2Property = this.Properties["Y2"]
            };
            this.Stroke = new BrushPropertyViewModel(model.Stroke.DesignValue, undoContext, this);
        }

        public BrushPropertyViewModel Stroke { get => this.stroke; set => this.stroke = value; }

        public override void Release() {
            this.Stroke.Release();
            this.Stroke = null;
            base.Release();
        }
    }
}
