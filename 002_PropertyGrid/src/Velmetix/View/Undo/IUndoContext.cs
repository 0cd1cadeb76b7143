/*
 * Contract of an undo history. Operations enter through Execute and are stepped through with Undo
 * and Redo. The atomic-operation calls open, close or cancel groupings, and StateChanged and
 * PostUndo notify listeners.
 */
namespace Velmetix.Core.Undo {
  public interface IUndoContext {
    object Owner { get; set; }
    bool CanUndo { get; }
    bool CanRedo { get; }
    bool InAtomicOperation { get; }
    bool IsPaused { get; set; }
    bool IsUndoingOrRedoing { get; }
    bool IsSaved { get; }

    event StateChangedEventHandler StateChanged;
    event PostUndoEventHandler PostUndo;

    void Execute (IUndoableOperation operation);
    void Undo ();
    void Redo ();
    void SetSaved ();
    void StartAtomicOperation ();
    void EndAtomicOperation ();
    void CancelAtomicOperation ();
    void EndAllAtomicOperations ();
  }
}
