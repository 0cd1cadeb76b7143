/*
 * Adds an attached property that makes a WPF control group its edits into atomic undo steps on the
 * framework's current undo context. The steps are opened and closed by keyboard focus, by mouse
 * press, or by both. Changing the property detaches the old mode's handlers and attaches only the
 * entry handler of the new mode. Each handler then swaps itself for its counterpart, so a control
 * alternates between waiting to start a group and waiting to end it. While a group is open, a
 * PostUndo subscription reopens a group after each Undo, which itself closes all open groups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Velmetix.Core.Undo {
  public static class UndoBehavior {
    /// <summary>
    /// Defaults to None, in which case no handlers are attached.
    /// </summary>
    public static readonly DependencyProperty AtomicChangeTypeProperty =
      DependencyProperty.RegisterAttached("AtomicChangeType", typeof(AtomicChangeEventType), typeof(UndoBehavior), new PropertyMetadata(AtomicChangeEventType.None, new PropertyChangedCallback(OnAtomicChangeTypeChanged)));

    public static AtomicChangeEventType GetAtomicChangeType (DependencyObject obj) {
      return (AtomicChangeEventType)obj.GetValue(AtomicChangeTypeProperty);
    }

    public static void SetAtomicChangeType (DependencyObject obj, AtomicChangeEventType value) {
      obj.SetValue(AtomicChangeTypeProperty, value);
    }

    private static void OnAtomicChangeTypeChanged (DependencyObject target, DependencyPropertyChangedEventArgs e) {
      if (target is System.Windows.Controls.Control c) {
        // Removes every handler the old mode could have attached, since removing one that is not
        // attached does nothing. EndAtomicOperation closes a group the control may have left open;
        // in UndoContext it does nothing when no group is open.
        switch ((AtomicChangeEventType)e.OldValue) {
          case AtomicChangeEventType.FocusAndMouse:
            Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
            c.GotKeyboardFocus -= AtomicChangeEventHandlerFocusAndMouseGotFocus;
            c.LostKeyboardFocus -= AtomicChangeEventHandlerFocusAndMouseLostFocus;
            c.PreviewMouseDown -= AtomicChangeEventHandlerFocusAndMouseMouseDown;
            c.PreviewMouseUp -= AtomicChangeEventHandlerFocusAndMouseMouseUp;
            break;
          case AtomicChangeEventType.FocusOnly:
            Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
            c.GotKeyboardFocus -= AtomicChangeEventHandlerGotFocus;
            c.LostKeyboardFocus -= AtomicChangeEventHandlerLostFocus;
            break;
          case AtomicChangeEventType.MouseOnly:
            Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
            c.PreviewMouseDown -= AtomicChangeEventHandlerMouseDown;
            c.PreviewMouseUp -= AtomicChangeEventHandlerMouseUp;
            break;
        }

        // Only the entry handlers are attached here; their counterparts are added once a group
        // starts.
        switch ((AtomicChangeEventType)e.NewValue) {
          case AtomicChangeEventType.FocusAndMouse:
            c.GotKeyboardFocus += AtomicChangeEventHandlerFocusAndMouseGotFocus;
            c.PreviewMouseDown += AtomicChangeEventHandlerFocusAndMouseMouseDown;
            break;
          case AtomicChangeEventType.FocusOnly:
            c.GotKeyboardFocus += AtomicChangeEventHandlerGotFocus;
            break;
          case AtomicChangeEventType.MouseOnly:
            c.PreviewMouseDown += AtomicChangeEventHandlerMouseDown;
            break;
        }
      }
    }

    #region GotFocus & LostFocus

    private static void AtomicChangeEventHandlerGotFocus (object sender, RoutedEventArgs e) {
      if (sender is System.Windows.Controls.Control c) {
        Framework.Instance.UndoManager.CurrentContext.PostUndo += AtomicChangeEventHandlerUndoControlFocus;
        c.GotKeyboardFocus -= AtomicChangeEventHandlerGotFocus;
        c.LostKeyboardFocus += AtomicChangeEventHandlerLostFocus;
        Framework.Instance.UndoManager.CurrentContext.StartAtomicOperation();
        // Marks the routed focus event handled, so later handlers on its route that do not ask for
        // handled events skip it.
        e.Handled = true;
      }
    }

    private static void AtomicChangeEventHandlerLostFocus (object sender, RoutedEventArgs e) {
      // Unsubscribed before the type check, so the reopen-after-undo hook is dropped even if the
      // sender is not a Control.
      Framework.Instance.UndoManager.CurrentContext.PostUndo -= AtomicChangeEventHandlerUndoControlFocus;
      if (sender is System.Windows.Controls.Control c) {
        c.GotKeyboardFocus += AtomicChangeEventHandlerGotFocus;
        c.LostKeyboardFocus -= AtomicChangeEventHandlerLostFocus;
        // Checked first because the group may already be closed, for example by Undo, which ends
        // all open groups.
        if (Framework.Instance.UndoManager.CurrentContext.InAtomicOperation)
          Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
      }
    }
    #endregion GotFocus & LostFocus

    private static void AtomicChangeEventHandlerMouseDown (object sender, MouseButtonEventArgs e) {
      if (sender is System.Windows.Controls.Control c) {
        Framework.Instance.UndoManager.CurrentContext.PostUndo += AtomicChangeEventHandlerUndoControlFocus;
        c.PreviewMouseDown -= AtomicChangeEventHandlerMouseDown;
        c.PreviewMouseUp += AtomicChangeEventHandlerMouseUp;
        Framework.Instance.UndoManager.CurrentContext.StartAtomicOperation();
      }
    }

    private static void AtomicChangeEventHandlerMouseUp (object sender, MouseButtonEventArgs e) {
      Framework.Instance.UndoManager.CurrentContext.PostUndo -= AtomicChangeEventHandlerUndoControlFocus;
      if (sender is System.Windows.Controls.Control c) {
        c.PreviewMouseDown += AtomicChangeEventHandlerMouseDown;
        c.PreviewMouseUp -= AtomicChangeEventHandlerMouseUp;
        if (Framework.Instance.UndoManager.CurrentContext.InAtomicOperation)
          Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
      }
    }

    #region GotFocusAndMouse

    private static void AtomicChangeEventHandlerFocusAndMouseGotFocus (object sender, RoutedEventArgs e) {
      if (sender is System.Windows.Controls.Control c) {
        Framework.Instance.UndoManager.CurrentContext.StartAtomicOperation();
        Framework.Instance.UndoManager.CurrentContext.PostUndo += AtomicChangeEventHandlerUndoControlFocus;
        // Both entry handlers come off, so a later click while focused does not open a second
        // group inside this one.
        c.GotKeyboardFocus -= AtomicChangeEventHandlerFocusAndMouseGotFocus;
        c.PreviewMouseDown -= AtomicChangeEventHandlerFocusAndMouseMouseDown;
        c.LostKeyboardFocus += AtomicChangeEventHandlerFocusAndMouseLostFocus;
      }
    }

    private static void AtomicChangeEventHandlerFocusAndMouseLostFocus (object sender, RoutedEventArgs e) {
      Framework.Instance.UndoManager.CurrentContext.PostUndo -= AtomicChangeEventHandlerUndoControlFocus;
      if (sender is System.Windows.Controls.Control c) {
        c.GotKeyboardFocus += AtomicChangeEventHandlerFocusAndMouseGotFocus;
        c.PreviewMouseDown += AtomicChangeEventHandlerFocusAndMouseMouseDown;
        c.LostKeyboardFocus -= AtomicChangeEventHandlerFocusAndMouseLostFocus;
        if (Framework.Instance.UndoManager.CurrentContext.InAtomicOperation)
          Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
      }
    }

    private static void AtomicChangeEventHandlerFocusAndMouseMouseDown (object sender, MouseButtonEventArgs e) {
      if (sender is System.Windows.Controls.Control c) {
        // Capturing the mouse keeps PreviewMouseUp coming to this control even if the button is
        // released outside it, so the group still gets closed.
        c.CaptureMouse();
        Framework.Instance.UndoManager.CurrentContext.StartAtomicOperation();
        // Removed so the focus change caused by this click does not start a nested group.
        c.GotKeyboardFocus -= AtomicChangeEventHandlerFocusAndMouseGotFocus;
        c.PreviewMouseDown -= AtomicChangeEventHandlerFocusAndMouseMouseDown;
        c.PreviewMouseUp += AtomicChangeEventHandlerFocusAndMouseMouseUp;
      }
    }

    private static void AtomicChangeEventHandlerFocusAndMouseMouseUp (object sender, MouseButtonEventArgs e) {
      if (sender is System.Windows.Controls.Control c) {
        c.ReleaseMouseCapture();
        // Ends the press's group, making the whole press-and-release one undo step.
        if (Framework.Instance.UndoManager.CurrentContext.InAtomicOperation)
          Framework.Instance.UndoManager.CurrentContext.EndAtomicOperation();
        // If still focused, a fresh group collects keyboard edits until focus is lost; otherwise
        // the control waits to gain focus again.
        if (c.IsFocused) {
          Framework.Instance.UndoManager.CurrentContext.StartAtomicOperation();
          c.LostKeyboardFocus += AtomicChangeEventHandlerFocusAndMouseLostFocus;
        }
        else {
          c.GotKeyboardFocus += AtomicChangeEventHandlerFocusAndMouseGotFocus;
        }
        // Re-arms mouse handling in both branches.
        c.PreviewMouseDown += AtomicChangeEventHandlerFocusAndMouseMouseDown;
        c.PreviewMouseUp -= AtomicChangeEventHandlerFocusAndMouseMouseUp;
      }
    }

    #endregion GotFocusAndMouse

    #region PostUndo

    /// <summary>
    /// Runs after every Undo on the context while subscribed. Undo has closed all groups, so this
    /// reopens one for the control whose focus or mouse group was open.
    /// </summary>
    private static void AtomicChangeEventHandlerUndoControlFocus (object sender, EventArgs e) {
      Framework.Instance.UndoManager.CurrentContext.StartAtomicOperation();
    }

    #endregion PostUndo
  }
}
