using Velmetix.Core.Undo;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using System.Windows;
using Velmetix.Core;

namespace App.Views
{
    /// <summary>
    /// Viewmodel class describing a TEXTGEOMETRY layer field type
    /// <para>
    /// This viewmodel class bridges the Viewmodel and the DataModel by providing additional rules for the fields to store the state of the datamodel
    /// </para>
    /// </summary>
    public sealed class TextGeometryLayerViewModel : ViewModelLayer
    {
        #region Fields

        private BrushPropertyViewModel _background;
        private BrushPropertyViewModel _stroke;
        private BrushPropertyViewModel _fill;
        private BrushPropertyViewModel _opacityMask;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public TextGeometryLayerViewModel(TextGeometryLayer model, IUndoContext context, ViewModelBase parent) : base(model, context, parent)
        {
            // Drag handles resize through NominalWidth and NominalHeight, while position and
            // rotation use the shared rectangle properties. Each name must be a key in Properties.
            Manipulator = new BoundsDragManipulator(this, ParentLayout)
            {
                TopProperty = Properties[nameof(BaseRectangleLayer.Top)],
                LeftProperty = Properties[nameof(BaseRectangleLayer.Left)],
                WidthProperty = Properties[nameof(TextGeometryLayer.NominalWidth)],
                HeightProperty = Properties[nameof(TextGeometryLayer.NominalHeight)],
                RotationProperty = Properties[nameof(BaseRectangleLayer.Rotation)]
            };

            // Each brush view model wraps the model's design value, shares this layer's undo
            // context and takes this layer as parent.
            Background = new BrushPropertyViewModel(model.Background.DesignValue, context, this);
            Stroke = new BrushPropertyViewModel(model.Stroke.DesignValue, context, this);
            Fill = new BrushPropertyViewModel(model.Fill.DesignValue, context, this);
            OpacityMask = new BrushPropertyViewModel(model.OpacityMask.DesignValue, context, this);
        }

        /// <summary>
        /// Releases the brushes
        /// </summary>
        public override void Release()
        {
            // Release may run only once: afterwards the brush properties are null and a second
            // call throws NullReferenceException. The brushes are released before being cleared
            // and before base.Release.
            Background.Release();
            Stroke.Release();
            Fill.Release();
            OpacityMask.Release();

            Background = null;
            Stroke = null;
            Fill = null;
            OpacityMask = null;
            base.Release();
        }

        /// <summary>
        /// Gets or sets the background
        /// </summary>
        public BrushPropertyViewModel Background
        {
            get { return _background; }
            set { _background = value; }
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
        /// Gets or sets the opacity mask
        /// </summary>
        public BrushPropertyViewModel OpacityMask { get => _opacityMask; set => _opacityMask = value; }
    }
}
