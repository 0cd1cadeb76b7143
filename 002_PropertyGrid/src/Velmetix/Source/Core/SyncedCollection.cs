/*
 * Mirrors an untyped IList as a list of wrapper objects of type T, each made by the Create
 * delegate, and keeps that list in step by handling the source's CollectionChanged event. Edits
 * flow the other way. Add, Insert, Move, RemoveAt and Clear change only the underlying list, each
 * as a do/undo pair run through the undo context. The change event the source then raises updates
 * the wrappers. Every change is forwarded on the synchronization context captured at construction.
 * Release unhooks from the source and drops the wrappers.
 */
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Velmetix.Core
{
    public class SyncedCollection<T> : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable<T>, IEnumerable
    {
        private IList underlyingCollection;
        private Func<object, T> create;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Wrappers sit at the same indexes as their source items. Every case in SourceChanged
        /// depends on that alignment.
        /// </summary>
        private readonly List<T> items = new List<T>(); // fixed private instance
        /// <summary>
        /// This is captured on the constructing thread. If that thread had no context, it is null,
        /// and events are raised on whatever thread the source changed on.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private IUndoContext undo;


        /// <summary>
        /// Wrappers for the existing items are built in source order before subscribing, so indexes
        /// line up from the start. If the source does not implement INotifyCollectionChanged, the
        /// wrappers are never updated after later edits.
        /// </summary>
        public SyncedCollection(IList underlyinglCollection, IUndoContext undo, Func<object, T> create)
        {
            this.undo = undo;
            this.Create = create;
            this.UnderlyingCollection = underlyinglCollection;

            foreach (var item in underlyinglCollection)
            {
                this.items.Add(Create(item));
            }

            var c = UnderlyingCollection as INotifyCollectionChanged;
            if (c != null)
            {
                c.CollectionChanged += SourceChanged;
            }
        }

        /// <summary>
        /// Every edit method goes through undo, which is cleared here. Make no edits after Release.
        /// </summary>
        public void Release()
        {
            var c = UnderlyingCollection as INotifyCollectionChanged;
            if (c != null)
            {
                c.CollectionChanged -= SourceChanged;
            }
            items.Clear();
            this.undo = null;
        }

        public void Add(object obj)
        {
            // The wrapper list is not changed here. It grows when the source raises its Add event.
            undo.Execute(new UndoableActionPair(() => UnderlyingCollection.Add(obj), () => UnderlyingCollection.Remove(obj)));
        }

        public int IndexOf(object item)
        {
            return UnderlyingCollection.IndexOf(item);
        }

        /// <summary>
        /// type must be the element type of the underlying list, so that reflection finds
        /// ObservableCollection&lt;type&gt;.Move(int, int). Undo swaps the indexes: a move from 1
        /// to 4 is undone by a move from 4 to 1.
        /// </summary>
        public void Move(int oldIndex, int newIndex, Type type)
        {
            var m = typeof(ObservableCollection<>).MakeGenericType(type).GetMethod("Move");
            undo.Execute(new UndoableActionPair(() => m.Invoke(UnderlyingCollection, new object[] { oldIndex, newIndex }), () => m.Invoke(UnderlyingCollection, new object[] { newIndex, oldIndex })));
        }

        public void Insert(int index, object item)
        {
            undo.Execute(new UndoableActionPair(() => UnderlyingCollection.Insert(index, item), () => UnderlyingCollection.RemoveAt(index)));
        }

        public void RemoveAt(int index)
        {
            // The index and the item are captured before execution. Undo then puts the same object
            // back at the same position.
            int i = index;
            var item = UnderlyingCollection[i];
            undo.Execute(new UndoableActionPair(() => UnderlyingCollection.RemoveAt(i), () => UnderlyingCollection.Insert(i, item)));
        }

        public void Clear()
        {
            // The items are copied into an array before clearing, so undo can add every item back
            // in its old order to the now-empty list.
            var items = new object[UnderlyingCollection.Count];
            UnderlyingCollection.CopyTo(items, 0);
            undo.Execute(new UndoableActionPair(() => UnderlyingCollection.Clear(), () => { foreach (var item in items) { UnderlyingCollection.Add(item); } }));
        }

        public bool Remove(object item)
        {
            // Only the first equal item is found. Removal then goes through RemoveAt so it can be
            // undone. Nothing changes when the item is absent.
            var index = UnderlyingCollection.IndexOf(item);
            if (index > -1)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        public IList UnderlyingCollection
        {
            get { return underlyingCollection; }
            private set { this.underlyingCollection = value; }
        }

        public Func<object, T> Create
        {
            get { return create; }
            set { this.create = value; }
        }
        public int Count
        {
            get { return items.Count; }
        }

        public T this[int i]
        {
            get
            {
                // An index at or above Count returns default(T) instead of throwing.
                if (items.Count > i)
                {
                    return items[i];
                }
                return default(T);
            }
        }

        /// <summary>
        /// Each case applies the source change to the wrapper list, then forwards an event that
        /// carries wrappers instead of source items.
        /// </summary>
        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int i;
            List<T> updatedItems;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    int oldStartingIndex = e.OldStartingIndex;
                    int newStartingIndex = e.NewStartingIndex;
                    // Example: moving from 0 to 2 on [a,b,c]. Removing a gives [b,c], and
                    // inserting at 2 gives [b,c,a], the same result ObservableCollection.Move
                    // produces.
                    var item = items[oldStartingIndex];
                    items.RemoveAt(oldStartingIndex);
                    items.Insert(newStartingIndex, item);
                    this.SendNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newStartingIndex, oldStartingIndex));
                    break;
                case NotifyCollectionChangedAction.Add:
                    // A new wrapper is made for each added item, and they are inserted as one
                    // block at NewStartingIndex.
                    updatedItems = new List<T>(e.NewItems.Count);
                    foreach (object newItem in e.NewItems)
                    {
                        var createdItem = Create(newItem);
                        updatedItems.Add(createdItem);
                    }
                    items.InsertRange(e.NewStartingIndex, updatedItems);
                    this.SendNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, updatedItems, e.NewStartingIndex));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The removed wrappers are collected from the same positions before
                    // RemoveRange, so the event can carry them.
                    var oldItems = new List<T>(e.OldItems.Count);
                    for (i = 0; i < e.OldItems.Count; i++)
                    {
                        oldItems.Add(items[i + e.OldStartingIndex]);
                    }
                    items.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                    this.SendNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, e.OldStartingIndex));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    items.Clear();
                    // A Reset carries no items, so every wrapper is rebuilt from the whole current
                    // source.
                    var newItems = new List<T>(UnderlyingCollection.Count);
                    foreach (var underlyingItem in UnderlyingCollection)
                    {
                        var createdItem = Create(underlyingItem);
                        newItems.Add(createdItem);
                    }
                    items.InsertRange(0, newItems);
                    this.SendNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Each replaced position gets a fresh wrapper. The old wrappers travel in the
                    // event as the old items.
                    updatedItems = new List<T>(e.OldItems.Count);
                    var newUpdatedItems = new List<T>(e.NewItems.Count);
                    for (i = 0; i < e.NewItems.Count; i++)
                    {
                        var index = e.NewStartingIndex + i;
                        updatedItems.Add(items[index]);
                        var createdItem = Create(e.NewItems[i]);
                        newUpdatedItems.Add(createdItem);
                        items[index] = createdItem;
                    }
                    this.SendNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newUpdatedItems, updatedItems, e.NewStartingIndex));
                    break;
                default:
                    // Any other action forwards a Reset without changing the wrapper list.
                    this.SendNotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
            }
        }
        private void SendNotifyCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // If we got that notification while we are on the right thread or we don't have a context, we go on.
            if ((SynchronizationContext.Current == context) || (context == null))
            {
                this.DoRaiseCollectionChanged(args);
            }
            else
            {
                // Send blocks until the handlers have run on the captured context's thread, so the
                // wrapper change is seen before the source event returns.
                context.Send(this.DoRaiseCollectionChanged, args);
            }
        }

        private void DoRaiseCollectionChanged(object param)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, (NotifyCollectionChangedEventArgs)param);
            }
            // "Items" is raised after every change so bindings to that property refresh.
            OnPropertyChanged("Items");
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
