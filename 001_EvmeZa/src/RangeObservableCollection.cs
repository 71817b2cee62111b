/*
 * An ObservableCollection whose range methods change many items and raise one change notice for
 * the whole call, so a bound list redraws once. It keeps a parameterless constructor and Add, so
 * Newtonsoft.Json can fill it straight from a JSON array.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EvmeZa
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public RangeObservableCollection() { }

        public RangeObservableCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Appends the items; the notice is an Add of all of them at the old end, or a Reset when
        /// asked for one.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            InsertItems(Count, collection, notificationMode);
        }

        /// <summary>
        /// Inserts the items in order starting at index, with one Add notice.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            InsertItems(index, collection, NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Removes every listed item that is present, with one Reset notice (the removed items
        /// need not sit side by side).
        /// </summary>
        public void RemoveRange(IEnumerable<T> collection)
        {
            CheckReentrancy();
            bool removed = false;
            foreach (var item in collection.ToList())
                removed |= Items.Remove(item);
            if (removed)
                NotifyReset();
        }

        /// <summary>
        /// Replaces the whole content with the items, with one Reset notice.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<T> collection)
        {
            CheckReentrancy();
            var added = collection.ToList();
            Items.Clear();
            foreach (var item in added)
                Items.Add(item);
            NotifyReset();
        }

        void InsertItems(int index, IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode)
        {
            CheckReentrancy();
            var added = collection.ToList();
            if (added.Count == 0)
                return;
            for (int i = 0; i < added.Count; i++)
                Items.Insert(index + i, added[i]);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            if (notificationMode == NotifyCollectionChangedAction.Reset)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            else
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, index));
        }

        void NotifyReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
