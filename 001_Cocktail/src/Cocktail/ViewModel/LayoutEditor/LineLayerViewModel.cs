/*
 * Wraps a LineLayer for the editor: a LineManipulatorViewModel edits its two endpoints through the
 * X1, Y1, X2 and Y2 properties, and its stroke brush is exposed as a BrushHolderViewModel.
 */
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;

using Velmetix.Core;
using Velmetix.Core.Undo;

using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class LineLayerViewModel : LayerViewModel
    {
        BrushHolderViewModel stroke;

        public LineLayerViewModel(LineLayer layer, IUndoContext undoContext, ViewModelBase parent)
            : base(layer, undoContext, parent)
        {
            Manipulator = new LineManipulatorViewModel(this, ParentLayout)
            {
                X1Property = Properties["X1"],
                Y1Property = Properties["Y1"],
                X2Property = Properties["X2"],
                Y2Property = Properties["Y2"]
            };
            Stroke = new BrushHolderViewModel(layer.Stroke.DesignValue, undoContext, this);
        }

        public BrushHolderViewModel Stroke { get => stroke; set => stroke = value; }

        #region IDispose
        /// <summary>
        /// Releases the stroke view model first, clears it, then runs the base release; Stroke is
        /// null afterwards.
        /// </summary>
        public override void Release()
        {
            Stroke.Release();
            Stroke = null;
            base.Release();
        }
        #endregion
    }
}
