using Velmetix.Core.Undo;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using System.Windows;
using Velmetix.Core;

namespace App.Views
{
    /// <summary>
    /// Viewmodel class describing a POLYGON layer field type
    /// <para>
    /// This viewmodel class bridges the Viewmodel and the DataModel by providing additional rules for the fields to store the state of the datamodel
    /// </para>
    /// </summary>
    public sealed class ViewModelPolygonLayer : ViewModelLayer
    {
        #region Fields

        private BrushPropertyViewModel _fill;
        private BrushPropertyViewModel _stroke;
        private BrushPropertyViewModel _opacityMask;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewModelPolygonLayer(PolygonLayer model, IUndoContext context, ViewModelBase parent) : base(model, context, parent)
        {
            // Width and Height come from PolygonLayer itself, while position and rotation come
            // from the BaseRectangleLayer properties. Each name must be a key in Properties.
            Manipulator = new BoundsDragManipulator(this, ParentLayout)
            {
                TopProperty = Properties[nameof(BaseRectangleLayer.Top)],
                LeftProperty = Properties[nameof(BaseRectangleLayer.Left)],
                WidthProperty = Properties[nameof(PolygonLayer.Width)],
                HeightProperty = Properties[nameof(PolygonLayer.Height)],
                RotationProperty = Properties[nameof(BaseRectangleLayer.Rotation)]
            };

            // Each brush view model wraps the model's design value, shares this layer's undo
            // context and takes this layer as parent.
            Fill = new BrushPropertyViewModel(model.Fill.DesignValue, context, this);
            Stroke = new BrushPropertyViewModel(model.Stroke.DesignValue, context, this);
            OpacityMask = new BrushPropertyViewModel(model.OpacityMask.DesignValue, context, this);
        }

        /// <summary>
        /// Gets or sets the fill
        /// </summary>
        public BrushPropertyViewModel Fill
        {
            get { return _fill; }
            set
            {
                _fill = value;
            }
        }

        /// <summary>
        /// Gets or sets the stroke
        /// </summary>
        public BrushPropertyViewModel Stroke
        {
            get { return _stroke; }
            set { _stroke = value; }
        }

        /// <summary>
        /// Gets or sets the opacity mask
        /// </summary>
        public BrushPropertyViewModel OpacityMask { get => _opacityMask; set => _opacityMask = value; }

        /// <summary>
        /// Releases the fill, stroke and opacity mask
        /// </summary>
        public override void Release()
        {
            // Call this only once, because the brushes are nulled below and a second call throws
            // NullReferenceException. The brushes are released before base.Release.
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
