/*
 * Carries the Property that changed, with its old and new value, to ValueChangedEventHandler
 * subscribers. All three are set once in the constructor and are read-only afterwards.
 */
using System;

namespace Velmetix.Core
{
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(Property property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public Property Property { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
