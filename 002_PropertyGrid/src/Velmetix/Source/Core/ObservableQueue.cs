using System.Collections.ObjectModel;

namespace Velmetix.Core
{
    /// <summary>
    /// An observable queue: when it is full and not resizable, adding an item drops the oldest one.
    /// </summary>
    public class ObservableQueue<T> : ObservableCollection<T>
    {
        public int Capacity { get; set; }

        public bool IsResizable { get; set; } = true;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            while (!IsResizable && Count > Capacity)
                RemoveAt(0);
        }
    }
}
