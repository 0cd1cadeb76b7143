/*
 * Keeps undo and redo history as two stacks and lets callers bundle operations into nested atomic
 * groups that undo as one step. A third stack holds the open groups above a null sentinel, so a
 * null top means no group is open. Execute runs an operation and files it into the innermost open
 * group or onto the undo stack. Closing the outermost group moves it onto the undo stack. Undo and
 * Redo first close every open group, and IsSaved compares the undo top with the operation marked
 * by SetSaved.
 */
using System;
using System.Collections.Generic;

namespace Velmetix.Core.Undo {
  public class UndoContext : Base, IUndoContext {
    private object _owner;
    private bool _isPaused;
    private bool _isUndoingOrRedoing;

    private StateChangedEventHandler _stateChanged;
    private PostUndoEventHandler _postUndo;

    private readonly Stack<IUndoableOperation> _undoStack;
    private readonly Stack<IUndoableOperation> _redoStack;
    /// <summary>
    /// The bottom entry is the null sentinel pushed in the constructor; every pop path checks for
    /// null first, so the sentinel stays and Peek never hits an empty stack.
    /// </summary>
    private readonly Stack<AtomicOperationGroup> _operationBufferStack;
    /// <summary>
    /// Compared by reference with the undo top, so it identifies a specific operation rather than a
    /// stack depth.
    /// </summary>
    private IUndoableOperation _savedMarker;

    public UndoContext (object owner = null) {
      _undoStack = new Stack<IUndoableOperation> ();
      _redoStack = new Stack<IUndoableOperation> ();
      _operationBufferStack = new Stack<AtomicOperationGroup> ();
      _operationBufferStack.Push (null);
      Owner = owner;
    }

    public object Owner {
      get { return _owner; }
      set { _owner = value; }
    }

    public bool CanUndo {
      get {
        // An open group counts even before anything has been added to it.
        return _undoStack.Count > 0 || _operationBufferStack.Peek () != null;
      }
    }

    public bool CanRedo {
      get { return _redoStack.Count > 0; }
    }

    public bool InAtomicOperation {
      get {
        return _operationBufferStack.Peek () != null;
      }
    }

    public bool IsPaused {
      get { return _isPaused; }
      set { _isPaused = value; }
    }

    public bool IsSaved {
      get {
        if (_savedMarker != null) {
          //NOTE: only saved if queue is populated and top of undo stack is the same as saved marker
          return (_undoStack.Count != 0 && _savedMarker == _undoStack.Peek ());
        }

        //NOTE: if we're at the beginning of the queue and no saved marker has been set then we're saved
        return _undoStack.Count == 0;
      }
    }

    public void SetSaved () {
      // Example: after A then B, the marker is B; undoing B makes A the top, so IsSaved turns
      // false until B is redone.
      _savedMarker = _undoStack.Count == 0 ? null : _undoStack.Peek ();

      OnPropertyChanged ("IsSaved");
    }

    public void Execute (IUndoableOperation operation) {
      // Pause state and target group are read before the operation runs. A paused operation still
      // takes effect but leaves no history.
      bool isRecording = !IsPaused;
      AtomicOperationGroup buffer = _operationBufferStack.Peek ();

      operation.Execute ();

      if (!isRecording) {
        return;
      }

      if (buffer != null) {
        buffer.AddOperation (operation);
      }
      else {
        _undoStack.Push (operation);
        // A new step discards the redo branch.
        _redoStack.Clear ();
      }

      OnPropertyChanged ("IsSaved");
      OnStateChanged ();
    }

    public bool IsUndoingOrRedoing {
      get { return _isUndoingOrRedoing; }
      private set { _isUndoingOrRedoing = value; }
    }

    public void Undo () {
      // Closes open groups first, so operations still buffered in them reach the undo stack and
      // can be undone.
      EndAllAtomicOperations ();

      if (_undoStack.Count > 0) {
        IUndoableOperation operation = _undoStack.Pop ();

        IsUndoingOrRedoing = true;
        try {
          operation.Undo ();
        } finally {
          // Reset in finally so the flag does not stay set if the operation throws.
          IsUndoingOrRedoing = false;
        }

        _redoStack.Push (operation);
      }

      // Raised even when nothing was undone; Redo does not raise it.
      OnPostUndo (new EventArgs ());
      OnPropertyChanged ("IsSaved");
      OnStateChanged ();
    }

    public void Redo () {
      EndAllAtomicOperations ();

      if (_redoStack.Count > 0) {
        IUndoableOperation operation = _redoStack.Pop ();

        IsUndoingOrRedoing = true;
        try {
          operation.Execute ();
        } finally {
          IsUndoingOrRedoing = false;
        }

        _undoStack.Push (operation);
      }

      OnPropertyChanged ("IsSaved");
      OnStateChanged ();
    }

    public void StartAtomicOperation () {
      AtomicOperationGroup buffer = _operationBufferStack.Peek ();
      AtomicOperationGroup newBuffer = new AtomicOperationGroup ();

      if (buffer != null) {
        // A nested group is stored inside its parent, so ending it leaves it there rather than
        // putting it on the undo stack.
        buffer.AddOperation (newBuffer);
      }

      _operationBufferStack.Push (newBuffer);
    }

    public void EndAtomicOperation () {
      AtomicOperationGroup buffer = _operationBufferStack.Peek ();

      if (buffer != null) {
        _operationBufferStack.Pop ();

        // Only the outermost group reaches the undo stack, and only if DidExecute reports true.
        // Example: Start, Start, Execute X, End, End pushes one group holding the inner group with
        // X.
        if (buffer.DidExecute () && _operationBufferStack.Peek () == null) {
          _undoStack.Push (buffer);
          _redoStack.Clear ();

          OnPropertyChanged ("IsSaved");
          OnStateChanged ();
        }
      }
    }

    public void CancelAtomicOperation () {
      if (_operationBufferStack.Peek () != null) {
        _operationBufferStack.Pop ();
      }
    }

    public void EndAllAtomicOperations () {
      AtomicOperationGroup buffer = _operationBufferStack.Peek ();

      while (buffer != null) {
        _operationBufferStack.Pop ();

        AtomicOperationGroup nextBuffer = _operationBufferStack.Peek ();
        if (nextBuffer == null) {
          if (buffer.DidExecute ()) {
            _undoStack.Push (buffer);
            _redoStack.Clear ();

            OnPropertyChanged ("IsSaved");
            OnStateChanged ();
          }
        }
        else if (!buffer.DidExecute ()) {
          nextBuffer.RemoveOperation (buffer);
        }


        buffer = _operationBufferStack.Peek ();
      }
    }

    #region StateChanged event

    public event StateChangedEventHandler StateChanged {
      add {
        StateChangedEventHandler handler = _stateChanged;
        StateChangedEventHandler assumed;
        do {
          assumed = handler;
          StateChangedEventHandler current = (StateChangedEventHandler)Delegate.Combine(assumed, value);
          // Retries when another thread replaced the handler between the read and the swap, so no
          // subscription is lost.
          handler = System.Threading.Interlocked.CompareExchange<StateChangedEventHandler>(ref _stateChanged, current, assumed);
        }
        while (handler != assumed);
      }
      remove {
        StateChangedEventHandler handler = _stateChanged;
        StateChangedEventHandler assumed;
        do {
          assumed = handler;
          StateChangedEventHandler current = (StateChangedEventHandler)Delegate.Remove(assumed, value);
          handler = System.Threading.Interlocked.CompareExchange<StateChangedEventHandler>(ref _stateChanged, current, assumed);
        }
        while (handler != assumed);
      }
    }

    protected virtual void OnStateChanged (EventArgs e = null) {
      // Called with no argument, it passes null event args.
      _stateChanged?.Invoke (this, e);
    }

    #endregion StateChanged event

    #region PostUndo event

    public event PostUndoEventHandler PostUndo {
      add {
        PostUndoEventHandler handler = _postUndo;
        PostUndoEventHandler assumed;
        do {
          assumed = handler;
          PostUndoEventHandler current = (PostUndoEventHandler)Delegate.Combine(assumed, value);
          handler = System.Threading.Interlocked.CompareExchange<PostUndoEventHandler>(ref _postUndo, current, assumed);
        }
        while (handler != assumed);
      }
      remove {
        PostUndoEventHandler handler = _postUndo;
        PostUndoEventHandler assumed;
        do {
          assumed = handler;
          PostUndoEventHandler current = (PostUndoEventHandler)Delegate.Remove(assumed, value);
          handler = System.Threading.Interlocked.CompareExchange<PostUndoEventHandler>(ref _postUndo, current, assumed);
        }
        while (handler != assumed);
      }
    }

    protected virtual void OnPostUndo (EventArgs e) {
      _postUndo?.Invoke (this, e);
    }

    #endregion PostUndo event

  }
}
