/*
 * Wraps a Dictionary and reports each change made through its public members (indexer set, Add,
 * Remove, Clear) as a CollectionChanged event, followed by PropertyChanged for Count, Item[], Keys
 * and Values, so bound views follow the content. Every such change passes through
 * OnCollectionChanged, where ChangeNotificationEnabled silences both kinds of event. For a batch,
 * switch it off, make the changes, switch it back on and call ForceRefresh. Reads go straight to
 * the inner dictionary, except the indexer, which gives default(TValue) for a missing key instead
 * of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Velmetix.Core
{
    /// <summary>
    /// A dictionary that notifies its changes. Reading a missing key gives the default value.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Subclasses that change this field directly bypass OnCollectionChanged, so no events are
        /// raised.
        /// </summary>
        protected Dictionary<TKey, TValue> m_dictionary = new Dictionary<TKey, TValue>();
        private bool m_changeNotificationEnabled = true;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While false, changes raise no events; <see cref="ForceRefresh"/> then tells the listeners once.
        /// </summary>
        public bool ChangeNotificationEnabled
        {
            get { return m_changeNotificationEnabled; }
            // Turning notifications back on does not replay the changes made meanwhile; only
            // ForceRefresh tells listeners about them.
            set { m_changeNotificationEnabled = value; }
        }

        public TValue this[TKey key]
        {
            // A missing key is not told apart from a stored default. With int values, both an
            // absent key and a stored 0 read as 0, so use TryGetValue or ContainsKey to tell them
            // apart.
            get { return m_dictionary.TryGetValue(key, out TValue value) ? value : default(TValue); }
            set
            {
                // The old value is looked up before the write so the event can carry it as the
                // replaced item. Writing an equal value still raises Replace.
                bool replace = m_dictionary.TryGetValue(key, out TValue old);
                m_dictionary[key] = value;
                if (replace)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old)));
                else
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            }
        }

        public ICollection<TKey> Keys => m_dictionary.Keys;

        public ICollection<TValue> Values => m_dictionary.Values;

        public int Count => m_dictionary.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before any event is raised, so listeners
            // never see a failed add.
            m_dictionary.Add(key, value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            // A missing key returns false and raises no event.
            if (!m_dictionary.TryGetValue(key, out TValue value))
                return false;
            m_dictionary.Remove(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both the key and the value match, compared with the default
            // equality of the pair.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            m_dictionary.Clear();
            // Raises Reset even when the dictionary was already empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key) => m_dictionary.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)m_dictionary).Contains(item);

        public bool TryGetValue(TKey key, out TValue value) => m_dictionary.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)m_dictionary).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => m_dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_dictionary.GetEnumerator();

        /// <summary>
        /// Tells the listeners that the whole dictionary may have changed.
        /// </summary>
        public void ForceRefresh()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While notifications are off, the property notices below are skipped too. A direct
            // call to OnPropertyChanged still fires.
            if (!m_changeNotificationEnabled)
                return;
            CollectionChanged?.Invoke(this, e);
            OnPropertyChanged("Count");
            // "Item[]" is the name WPF bindings watch for indexer changes.
            OnPropertyChanged("Item[]");
            OnPropertyChanged("Keys");
            OnPropertyChanged("Values");
        }

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
