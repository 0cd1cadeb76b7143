using System.ComponentModel;

namespace Velmetix.Core
{
    public class Base : INotifyPropertyChanged, IBase
    {
        public Base()
        {               
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
