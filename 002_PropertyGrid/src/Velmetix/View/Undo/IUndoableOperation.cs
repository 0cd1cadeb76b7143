/*
 * An operation that can be run, then reversed by Undo.
 */
namespace Velmetix.Core.Undo {
  public interface IUndoableOperation {
    void Execute ();
    void Undo ();
  }
}
