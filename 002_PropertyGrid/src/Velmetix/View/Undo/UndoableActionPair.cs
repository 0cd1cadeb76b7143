/*
 * Turns two delegates into an undoable operation: Execute runs the first, Undo the second, and
 * redo runs the first again.
 */
using System;

namespace Velmetix.Core.Undo {
  public class UndoableActionPair : IUndoableOperation {
    private Action _doAction;
    private Action _undoAction;

    public UndoableActionPair (Action doAction, Action undoAction) {
      _doAction = doAction;
      _undoAction = undoAction;
    }

    public void Execute () {
      _doAction.Invoke();
    }

    public void Undo () {
      _undoAction.Invoke ();
    }
  }
}
