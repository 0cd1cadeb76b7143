using Cocktail.Model.Layers;
using Velmetix.Core.Undo;
using Velmetix.Core;

namespace App.Views
{
    /// <summary>
    /// Represents the properties of an ellipse layer.
    /// </summary>
    internal sealed class EllipseLayerViewModel : AnimatorLayerPropertiesVM
    {
        public EllipseLayerViewModel(EllipseLayer layer, IUndoContext context, ViewModelBase parent)
            : base(layer, context, parent)
        {

            Manipulator = new BoundsDragManipulator(this, ParentLayout)
            {
                TopProperty = Properties[EllipseLayer.TopPropertyName],
                LeftProperty = Properties[EllipseLayer.LeftPropertyName],
                WidthProperty = Properties[EllipseLayer.WidthPropertyName],
                HeightProperty = Properties[EllipseLayer.HeightPropertyName],
                RotationProperty = Properties[EllipseLayer.RotationPropertyName]
            };

            this.Fill = new BrushPropertyViewModel(layer.Fill.DesignValue, context, this);
            this.Stroke = new BrushPropertyViewModel(layer.Stroke.DesignValue, context, this);
            this.OpacityMask = new BrushPropertyViewModel(layer.OpacityMask.DesignValue, context, this);
        }


        /// <summary>
        /// Gets or sets the fill VM.
        /// </summary>
        public BrushPropertyViewModel Fill
        {
            get { return fill; }
            set { fill = value; }
        }
        private BrushPropertyViewModel fill = null;


        /// <summary>
        /// Gets or sets the stroke VM.
        /// </summary>
        public BrushPropertyViewModel Stroke
        {
            get { return stroke; }
            set { stroke = value; }
        }
        private BrushPropertyViewModel stroke = null;


        /// <summary>
        /// Gets or sets the opacity mask VM.
        /// </summary>
        public BrushPropertyViewModel OpacityMask
        {
            get { return opacityMask; }
            set { opacityMask = value; }
        }
        private BrushPropertyViewModel opacityMask = null;



        /// <summary>
        /// Releases memory resources.
        /// </summary>
        public override void Release()
        {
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
