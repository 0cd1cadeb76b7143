using Velmetix.Core.Undo;
using System;
using System.Linq;

namespace Velmetix.Core {
    /// <summary>
    /// Global Framework class, mandated to allow access to Framework-level features from anywhere
    /// </summary>
    public class Framework {
        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance on first access, and its default mode is
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<Framework> lazyInstance = new Lazy<Framework>(() => new Framework());
        public static Framework Instance => lazyInstance.Value;

        private UndoManager undoManager;
        public UndoManager UndoManager {
            get => undoManager;
            set => undoManager = value;
        }

        private Framework() {
            // The manager starts with a current context, so callers need not create one first.
            UndoManager = new UndoManager() { CurrentContext = new UndoContext(null) };
        }
    }
}
