/*
 * Wraps an ellipse layer for the layout editor. The constructor hands a rectangle manipulator the
 * layer's top, left, width, height and rotation entries. It also builds fill, stroke and
 * opacity-mask brush holders from each brush's design value, sharing the constructor's undo
 * context. Release frees those three holders and clears them before the base release.
 */
using Cocktail.Model.Layers;
using Velmetix.Core.Undo;
using Velmetix.Core;

namespace Cocktail.ViewModel.LayoutEditor
{
    /// <summary>
    /// Represents the properties of an ellipse layer.
    /// </summary>
    internal sealed class EllipseLayerViewModel : LayerViewModel
    {
        public EllipseLayerViewModel(EllipseLayer layer, IUndoContext context, ViewModelBase parent)
            : base(layer, context, parent)
        {

            // Properties is indexed here, after the base constructor has run with the layer and
            // context.
            Manipulator = new RectangleManipulatorViewModel(this, ParentLayout)
            {
                TopProperty = Properties[Cocktail.Properties.Layout.TopProperty],
                LeftProperty = Properties[Cocktail.Properties.Layout.LeftProperty],
                WidthProperty = Properties[Cocktail.Properties.Layout.WidthProperty],
                HeightProperty = Properties[Cocktail.Properties.Layout.HeightProperty],
                RotationProperty = Properties[Cocktail.Properties.Layout.RotationProperty]
            };

            // Each holder starts from the brush's DesignValue only and takes this view-model as
            // its parent.
            this.Fill = new BrushHolderViewModel(layer.Fill.DesignValue, context, this);
            this.Stroke = new BrushHolderViewModel(layer.Stroke.DesignValue, context, this);
            this.OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, context, this);
        }


        /// <summary>
        /// Gets or sets the fill VM.
        /// </summary>
        public BrushHolderViewModel Fill
        {
            get { return fill; }
            set { fill = value; }
        }
        private BrushHolderViewModel fill = null;


        /// <summary>
        /// Gets or sets the stroke VM.
        /// </summary>
        public BrushHolderViewModel Stroke
        {
            get { return stroke; }
            set { stroke = value; }
        }
        private BrushHolderViewModel stroke = null;


        /// <summary>
        /// Gets or sets the opacity mask VM.
        /// </summary>
        public BrushHolderViewModel OpacityMask
        {
            get { return opacityMask; }
            set { opacityMask = value; }
        }
        private BrushHolderViewModel opacityMask = null;



        /// <summary>
        /// Releases memory resources.
        /// </summary>
        public override void Release()
        {
            // Fill, Stroke and OpacityMask must be non-null here, as the constructor leaves them.
            // This method then sets them to null.
            Fill.Release();
            Stroke.Release();
            OpacityMask.Release();

            Fill = null;
            Stroke = null;
            OpacityMask = null;

            base.Release();
        }

    }
}
