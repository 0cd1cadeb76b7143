using Cocktail.Model;
using Cocktail.Model.Export;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cocktail.ViewModel.Export
{
    /// <summary>
    /// A view model that exports set elements to files (or a printer) with its own settings.
    /// </summary>
    public interface IExporterViewModel
    {
        string Name { get; }

        ExportResult LastResult { get; }

        PropertyCollection Properties { get; set; }

        IUndoContext UndoContext { get; }

        /// <summary>
        /// Exports the items; the task completes when the export has finished.
        /// </summary>
        Task Export( IList<SetElement> setItems, string containerName );
    }
}
