/*
 * Records one property assignment made through reflection so it can be applied and reversed. After
 * each assignment it raises a change notification on owners that implement IBase. TryMerge lets
 * consecutive edits of the same property on the same object collapse into one step.
 */
using System;
using System.Reflection;

namespace Velmetix.Core.Undo {
  public class PropertyChangeOperation : IUndoableOperation {
    private readonly object _owner;
    private readonly PropertyInfo _propertyInfo;
    private readonly string _name;
    private readonly object _oldValue;
    /// <summary>
    /// Not readonly because TryMerge replaces it with a later operation's target value.
    /// </summary>
    private object _newValue;

    public PropertyChangeOperation (object owner, PropertyInfo propertyInfo, string name, object oldValue, object newValue) {
      _owner = owner;
      _propertyInfo = propertyInfo;
      _name = name;
      _oldValue = oldValue;
      _newValue = newValue;
    }

    public object Owner {
      get { return _owner; }
    }

    public PropertyInfo PropertyInfo {
      get { return _propertyInfo; }
    }

    public void Execute () {
      _propertyInfo.SetValue (_owner, _newValue, null);
      if(_owner is IBase) {
        ((IBase)_owner).OnPropertyChanged (_name);
      }
    }

    public void Undo () {
      _propertyInfo.SetValue (_owner, _oldValue, null);
      if(_owner is IBase) {
        ((IBase)_owner).OnPropertyChanged (_name);
      }
    }

    public bool TryMerge (PropertyChangeOperation later) {
      // The owner is compared by reference. The kept old value plus the later new value spans both
      // edits: 1 to 2 merged with 2 to 3 becomes 1 to 3, so one Undo restores 1.
      if (_owner == later._owner && _propertyInfo.Equals (later._propertyInfo)) {
        _newValue = later._newValue;
        return true;
      }
      return false;
    }
  }
}
