/*
 * View model for a QR code layer. It wires a bounds drag manipulator to the layer's Top, Left,
 * Width, Height and Rotation properties. It also wraps the model's foreground, background and
 * opacity mask brushes in brush property view models that share the layer's undo context. Release
 * tears these brush view models down before the base release runs.
 */
using Cocktail.Model.Layers;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed class QrCodeLayerVM : BaseLayerVM
    {
        public QrCodeLayerVM(QrCodeLayer model, IUndoContext undoContext, ViewModelBase parent) :
            base(model, undoContext, parent)
        {
            // The nameof keys must match the model's property names in the Properties collection,
            // which the base constructor has already filled by this point.
            Manipulator = new BoundsDragManipulator(this, ParentLayout)
            {
                TopProperty = Properties[nameof(QrCodeLayer.Top)],
                LeftProperty = Properties[nameof(QrCodeLayer.Left)],
                WidthProperty = Properties[nameof(QrCodeLayer.Width)],
                HeightProperty = Properties[nameof(QrCodeLayer.Height)],
                RotationProperty = Properties[nameof(QrCodeLayer.Rotation)],
            };

            Foreground = new BrushPropertyViewModel(model.Foreground.DesignValue, undoContext, this);
            Background = new BrushPropertyViewModel(model.Background.DesignValue, undoContext, this);
            OpacityMask = new BrushPropertyViewModel(model.OpacityMask.DesignValue, undoContext, this);
        }

        BrushPropertyViewModel _Foreground;
        public BrushPropertyViewModel Foreground
        {
            get { return _Foreground; }
            set
            {
                _Foreground = value;
            }
        }

        BrushPropertyViewModel _Background;
        public BrushPropertyViewModel Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
            }
        }

        BrushPropertyViewModel _OpacityMask;
        public BrushPropertyViewModel OpacityMask
        {
            get { return _OpacityMask; }
            set
            {
                _OpacityMask = value;
            }
        }

        /// <summary>
        /// Afterwards the brush properties are null, so a second call would fail at the first
        /// Release.
        /// </summary>
        public override void Release()
        {
            Foreground.Release();
            Background.Release();
            OpacityMask.Release();
            Foreground = null;
            Background = null;
            OpacityMask = null;
            base.Release();
        }
    }
}
