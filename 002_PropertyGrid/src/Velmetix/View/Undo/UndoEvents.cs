using System;

namespace Velmetix.Core.Undo {
  public delegate void StateChangedEventHandler (object sender, EventArgs e);

  public delegate void PostUndoEventHandler (object sender, EventArgs e);

  /// <summary>
  /// Which events of an element open and close an atomic undo operation (see <see cref="UndoBehavior"/>).
  /// </summary>
  public enum AtomicChangeEventType {
    None,
    FocusAndMouse,
    FocusOnly,
    MouseOnly
  }
}
