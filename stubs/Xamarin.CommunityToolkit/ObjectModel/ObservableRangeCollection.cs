// Stand-in for the Xamarin.CommunityToolkit package (not served here): ObservableRangeCollection,
// an ObservableCollection that adds many items with one change notice.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// Only AddRange is added here; the toolkit's ObservableRangeCollection also has RemoveRange,
    /// Replace and ReplaceRange.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        // Adds the items and raises one CollectionChanged: Add with the new items, or Reset.
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
                throw new ArgumentException("Mode must be Add or Reset.", nameof(notificationMode));

            CheckReentrancy();

            var startIndex = Count;
            var added = new List<T>(collection);
            foreach (var item in added)
                Items.Add(item);

            if (added.Count == 0)
                return;

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            if (notificationMode == NotifyCollectionChangedAction.Reset)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            else
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }
    }
}
