/*
 * A shared INotifyPropertyChanged base. OnPropertyChanged raises PropertyChanged, using the
 * calling member's name when none is passed, and does nothing without subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Velmetix.Core
{
    public class Base : INotifyPropertyChanged, IBase
    {
        public Base()
        {               
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
