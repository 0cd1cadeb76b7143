/*
 * Mirrors an untyped IDictionary as a dictionary of wrapper values of type TValue, made by the
 * Create delegate under the same keys. It keeps the two in step through the source's
 * CollectionChanged event. Add, Remove and Clear change only the underlying dictionary, as
 * undoable pairs run through the undo context. The source's event then updates the wrappers.
 * Unlike SyncedCollection, events are raised directly on the thread that reported the change, and
 * only Add, Remove and Reset are handled.
 */
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Velmetix.Core
{
    public class SyncedDictionary<TKey, TValue> : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable
    {
        private IDictionary underlyingDictionary;
        private Func<object, TValue> create;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Keys match the underlying dictionary. This dictionary changes only inside SourceChanged.
        /// </summary>
        private Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>(); // fixed private instance
        private IUndoContext undo;

        /// <summary>
        /// Each source entry is read as KeyValuePair&lt;TKey, object&gt;. The source must implement
        /// INotifyCollectionChanged, because the cast result is used without a null check.
        /// </summary>
        public SyncedDictionary(IDictionary underlyingDictionary, IUndoContext undo, Func<object, TValue> create)
        {
            this.undo = undo;
            this.Create = create;

            this.UnderlyingDictionary = underlyingDictionary;
            foreach (KeyValuePair<TKey, object> kvp in underlyingDictionary)
            {
                TValue createdItem = Create(kvp.Value);
                items.Add(kvp.Key, createdItem);
            }
            (UnderlyingDictionary as INotifyCollectionChanged).CollectionChanged += SourceChanged;
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<KeyValuePair<TKey, TValue>> oldItems, newItems;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    newItems = new List<KeyValuePair<TKey, TValue>>(e.NewItems.Count);
                    // Added entries are read as key/value pairs. items.Add throws
                    // ArgumentException if a key is already mirrored.
                    foreach (KeyValuePair<TKey, object> newItemKvp in e.NewItems)
                    {
                        TValue createdItem = Create(newItemKvp.Value);
                        var kvp = new KeyValuePair<TKey, TValue>(newItemKvp.Key, createdItem);
                        newItems.Add(kvp);
                        this.items.Add(kvp.Key, kvp.Value);
                    }
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems));
                    this.OnPropertyChanged("Items");
                    break;
                case NotifyCollectionChangedAction.Remove:
                    oldItems = new List<KeyValuePair<TKey, TValue>>(e.OldItems.Count);
                    // Each old wrapper is looked up by key before it is removed, so the event can
                    // carry it. A key that is not mirrored throws KeyNotFoundException.
                    foreach (KeyValuePair<TKey, object> newItemKvp in e.OldItems)
                    {
                        oldItems.Add(new KeyValuePair<TKey, TValue>(newItemKvp.Key, items[newItemKvp.Key]));
                        items.Remove(newItemKvp.Key);
                    }
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, e.OldStartingIndex));
                    this.OnPropertyChanged("Items");
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset rebuilds every wrapper from the whole current source.
                    items.Clear();
                    foreach (KeyValuePair<TKey, object> kvp in UnderlyingDictionary)
                    {
                        TValue createdItem = Create(kvp.Value);
                        items.Add(kvp.Key, createdItem);
                    }
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    this.OnPropertyChanged("Items");
                    break;
                default:
                    // Replace, Move and any other action throw, leaving the wrappers unchanged.
                    throw new NotSupportedException();
            }
        }

        public void Add(TKey key, object value)
        {
            // Undo removes the entry by its key.
            undo.Execute(new UndoableActionPair(() => UnderlyingDictionary.Add(key, value), () => UnderlyingDictionary.Remove(key)));
        }

        public void Remove(TKey key)
        {
            TKey keyParam = key;
            // The value is captured before execution, so undo restores the same key with the same
            // value.
            object value = UnderlyingDictionary[keyParam];
            undo.Execute(new UndoableActionPair(() => UnderlyingDictionary.Remove(keyParam), () => UnderlyingDictionary.Add(keyParam, value)));
        }

        public void Clear()
        {
            var items = new KeyValuePair<TKey, object>[UnderlyingDictionary.Count];
            // The entries are copied before clearing, so undo can add every one of them back.
            UnderlyingDictionary.CopyTo(items, 0);
            undo.Execute(new UndoableActionPair(() => UnderlyingDictionary.Clear(), () => { foreach (var item in items) { UnderlyingDictionary.Add(item.Key, item.Value); } }));
        }


        public IDictionary UnderlyingDictionary
        {
            get { return underlyingDictionary; }
            private set { this.underlyingDictionary = value; }
        }

        public Func<object, TValue> Create
        {
            get { return create; }
            set { this.create = value; }
        }
        public TValue this[TKey i]
        {
            get
            {
                // Uses the Dictionary indexer, so a key that is not mirrored throws
                // KeyNotFoundException.
                return items[i];
            }
        }


        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
