using Cocktail.Model.Export;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail
{
    /// <summary>
    /// View model for <see cref="LayoutExporterMap"/>.
    /// </summary>
    internal sealed class LayoutExporterMapViewModel : ViewModelBase
    {
        private LayoutExporterMap _map;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutExporterMapViewModel"/> class.
        /// </summary>
        /// <param name="map">The model to decorate.</param>
        /// <param name="undoContext">Undo context the view model records its changes in.</param>
        public LayoutExporterMapViewModel(LayoutExporterMap map, IUndoContext undoContext) : base(map, undoContext)
        {
            // Assigned through the property so that the change notification is raised during
            // construction too.
            Model = map;
        }

        /// <summary>
        /// Model this view model decorates.
        /// </summary>
        public LayoutExporterMap Model
        {
            get => _map;
            set
            {
                // There is no equality check, so assigning the same instance still raises the
                // notification.
                _map = value;
                OnPropertyChanged(nameof(Model));
            }
        }
    }
}
