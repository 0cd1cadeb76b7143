/*
 * View model for a rectangle layer. The constructor attaches a BoundsDragManipulator to the
 * layer's Top, Left, Width, Height and Rotation entries in Properties, so drags act on those
 * properties. It also wraps the model's fill, stroke and opacity-mask design values in
 * DesignValueBinding objects tied to the undo context. Release frees the three bindings before the
 * base class releases its own state.
 */
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Properties;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed class RectangleLayerViewModel : BaseRectangleLayerViewModel
    {
        private DesignValueBinding fill;
        private DesignValueBinding stroke;
        private DesignValueBinding opmask;

        public RectangleLayerViewModel(RectangleLayer rectModel, IUndoContext doc, ViewModelBase parentData)
            : base(rectModel, doc, parentData)
        {
            this.Manipulator = new BoundsDragManipulator(this, this.ParentLayout)
            {
                TopProperty = this.Properties["Top"],
                LeftProperty = this.Properties["Left"],
                WidthProperty = this.Properties["Width"],
                HeightProperty = this.Properties["Height"],
                RotationProperty = this.Properties["Rotation"]
            };

            this.Fill = new DesignValueBinding(rectModel.Fill.DesignValue, doc, this);
            this.Stroke = new DesignValueBinding(rectModel.Stroke.DesignValue, doc, this);
            this.OpacityMask = new DesignValueBinding(rectModel.OpacityMask.DesignValue, doc, this);
        }

        public DesignValueBinding Fill
        {
            get { return this.fill; }
            set { this.fill = value; }
        }
        public DesignValueBinding Stroke
        {
            get { return this.stroke; }
            set { this.stroke = value; }
        }
        public DesignValueBinding OpacityMask
        {
            get { return this.opmask; }
            set { this.opmask = value; }
        }

        public override void Release()
        {
            this.Fill.Release();
            this.Stroke.Release();
            this.OpacityMask.Release();
            // Release is meant to run once, because afterwards the three properties are null.
            this.Fill = null!;
            this.Stroke = null!;
            this.OpacityMask = null!;
            base.Release();
        }
    }
}
