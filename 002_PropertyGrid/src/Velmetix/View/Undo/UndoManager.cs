/*
 * Holds the current undo context. Switching to a different one first closes all atomic groups
 * still open in the old one, then raises a change notification; assigning the same context does
 * nothing.
 */
namespace Velmetix.Core.Undo {
  public class UndoManager : Base {
    public static NullUndoContext NullContext = new NullUndoContext ();

    private IUndoContext _currentContext;

    public IUndoContext CurrentContext {
      get { return _currentContext; }
      set {
        if (_currentContext != null && _currentContext != value) {
          _currentContext.EndAllAtomicOperations ();
        }

        if (_currentContext != value) {
          _currentContext = value;
          OnPropertyChanged ("CurrentContext");
        }
      }
    }
  }
}
