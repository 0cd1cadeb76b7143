using Cocktail.Model.Encoders;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel
{
    /// <summary>
    /// View model for all Encoder subclasses.
    /// </summary>
    public class EncoderViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructs an EncoderViewModel instance.
        /// </summary>
        /// <param name="model">The model for this view model.</param>
        public EncoderViewModel( Encoder model, IUndoContext undoContext = null ) : base( model, undoContext )
        {
            _Model = model;
        }

        /// <summary>
        /// Gets/sets the model for this view model.
        /// </summary>
        public Encoder Model
        {
            get
            {
                return _Model;
            }
            set
            {
                _Model = value;
                // Rebuilding Properties binds property editing to the new model; without it, edits
                // would still go to the previous encoder. The undo context stays the same.
                Properties = new PropertyCollection( _Model, UndoContext );
                OnPropertyChanged( nameof( Model ) );
            }
        }

        Encoder _Model;
    }
}
