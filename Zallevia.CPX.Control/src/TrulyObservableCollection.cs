/*
 * Extends ObservableCollection so that a property change on a contained item is reported as a
 * collection Replace of that item with itself, at its index. The collection subscribes to each
 * item as it is added and unsubscribes when it is removed or replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zallevia.CPX.Control
{
    public class TrulyObservableCollection<T> : ObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        public TrulyObservableCollection()
        {
            CollectionChanged += FullObservableCollectionCollectionChanged;
        }

        protected override void ClearItems()
        {
            // Clear raises a Reset without old items, so the handlers are removed here before the
            // base clears the list.
            foreach (T item in Items)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
            base.ClearItems();
        }

        void FullObservableCollectionCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Object item in e.NewItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object item in e.OldItems)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
                }
            }
        }

        void ItemPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // IndexOf returns the first equal item, so an item held twice is reported at its first
            // index.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender));
            OnCollectionChanged(args);
        }
    }
}
