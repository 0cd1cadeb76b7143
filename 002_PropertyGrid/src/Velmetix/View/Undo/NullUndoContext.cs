/*
 * Acts as an undo context that records nothing: Execute runs the operation at once and keeps no
 * history, the undo, redo, save and atomic-group calls do nothing, and every state query reports
 * false. Owner and IsPaused only store what is assigned, and IsPaused has no effect on Execute.
 */
namespace Velmetix.Core.Undo {
  public class NullUndoContext : IUndoContext {
    private object _owner;
    private bool _isPaused;

    public NullUndoContext () { }

    public object Owner {
      get { return _owner; }
      set { _owner = value; }
    }

    public bool CanUndo {
      get { return false; }
    }

    public bool CanRedo {
      get { return false; }
    }

    public bool InAtomicOperation {
      get { return false; }
    }

    public bool IsPaused {
      get { return _isPaused; }
      set { _isPaused = value; }
    }

    public bool IsUndoingOrRedoing {
      get { return false; }
    }

    public bool IsSaved {
      get { return false; }
    }

    #region StateChanged event

    /// <summary>
    /// Declared to satisfy the interface; nothing in this class raises it or PostUndo.
    /// </summary>
    public event StateChangedEventHandler StateChanged;

    #endregion StateChanged event

    #region PostUndo event

    public event PostUndoEventHandler PostUndo;

    #endregion PostUndo event

    public void CancelAtomicOperation () { }

    public void EndAllAtomicOperations () { }

    public void EndAtomicOperation () { }

    public void Execute (IUndoableOperation operation) {
      operation.Execute ();
    }

    public void Redo () { }

    public void SetSaved () { }

    public void StartAtomicOperation () { }

    public void Undo () { }
  }
}
