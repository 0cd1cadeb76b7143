using System.Collections.Concurrent;
using System.Windows;

using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel
{
    public class PreviewViewModel : ViewModelBase
    {
        #region Fields

        private Cocktail.Model.Layout _model;
        private SyncedCollection<LayerViewModel> _layers;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a default instance of this class.
        /// </summary>
        public PreviewViewModel() : base(null, new UndoContext(null)) { }

        /// <summary>
        /// model must be non-null because model.Layers is read here. The parameterless constructor
        /// passes null and leaves Layers unset.
        /// </summary>
        public PreviewViewModel(Cocktail.Model.Layout model, IUndoContext undoContext) : base(model, undoContext)
        {
            _model = model;
            Layers = new SyncedCollection<LayerViewModel>(model.Layers, this.UndoContext, (obj) =>
            {
                return LayerListConverter(obj);
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// A method that specifies how model Layer items will be converted for use in
        /// view models (particularly as part of this view model).
        /// </summary>
        private LayerViewModel LayerListConverter(object obj)
        {
            // Layer types other than RectangleLayer and TextLayer convert to null.
            LayerViewModel layer = null;
            if (obj is Cocktail.Model.Layers.RectangleLayer rl)
            {
                layer = new LayoutEditor.RectangleLayerViewModel(rl, this.UndoContext, null);
            }
            else if (obj is Cocktail.Model.Layers.TextLayer tl)
            {
                layer = new LayoutEditor.TextLayerViewModel(tl, this.UndoContext, null);
            }

            // Every conversion overwrites the global selection, so the last layer converted
            // becomes selected. An unsupported layer sets the selection to null.
            Globals.Instance.SelectedItem = layer;

            return layer;

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the stored model for this view model.
        /// </summary>
        public Cocktail.Model.Layout Model
        {
            get => _model;

            set
            {
                _model = value;
                // Only Properties is rebuilt for the new model. Layers keeps the collection
                // created in the constructor.
                this.Properties = new PropertyCollection(_model, this.UndoContext);
                this.OnPropertyChanged(nameof(this.Model));
            }
        }

        /// <summary>
        /// Gets or sets collection of visible layers
        /// </summary>
        public SyncedCollection<LayerViewModel> Layers
        {
            get => _layers;
            set
            {
                _layers = value;
                this.OnPropertyChanged(nameof(this.Layers));
            }
        }


        #endregion

    }
}
