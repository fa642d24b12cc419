using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// ObservableCollection that delivers change events to each handler on its target's dispatcher
    /// thread when that target is a DispatcherObject. Range add, range remove and clear raise one
    /// event instead of one per item.
    /// </summary>
    public class AdvancedObservableCollection<T> : ObservableCollection<T>
    {
        #region Private Members

        private bool _suppressCollectionChanged;

        /// <summary>
        /// Handlers are tracked here as well as on the base event so each can be called
        /// individually and marshalled to its own dispatcher. Guarded by _collectionChangedLock;
        /// events call a copy taken under the lock, so handlers run without it.
        /// </summary>
        protected readonly IList<NotifyCollectionChangedEventHandler> _collectionChangedHandlers = new List<NotifyCollectionChangedEventHandler>();
        private readonly IList<PropertyChangedEventHandler> _propertyChangedHandlers = new List<PropertyChangedEventHandler>();

        // locks
        private readonly object _collectionChangedLock = new object();
        private readonly object _propertyChangedLock = new object();
        #endregion
        #region Constructors

        public AdvancedObservableCollection()
        {
        }

        public AdvancedObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public AdvancedObservableCollection(List<T> list) : base(list)
        {
        }

        #endregion

        #region overriddes
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While blocked, the base class rejects changes that a handler makes during
            // notification if more than one handler is attached.
            using (BlockReentrancy())
            {
                // Set during bulk operations so per-item events are dropped and one combined event
                // is raised afterwards.
                if (_suppressCollectionChanged)
                    return;

                NotifyCollectionChangedEventHandler[] handlers;
                lock(_collectionChangedLock)
                    handlers = _collectionChangedHandlers.ToArray();

                foreach(var handler in handlers)
                {
                    RaiseCollectionChangedThreadSafe(handler, e);
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler[] handlers;
            lock (_propertyChangedLock)
                handlers = _propertyChangedHandlers.ToArray();

            foreach (var handler in handlers)
            {
                var target = handler.Target as DispatcherObject;
                if (target != null && !target.CheckAccess())
                {
                    target.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                }
                else
                {
                    handler(this, e);
                }
            }
        }

        protected override void ClearItems()
        {
            if (Count == 0)
                return;

            // Copied before clearing so the Remove event can still carry the old items.
            var removed = new List<T>(this);

            // Suppresses the Reset raised by base.ClearItems. The Count and indexer property
            // notifications still fire.
            _suppressCollectionChanged = true;
            try
            {
                base.ClearItems();
            }
            finally
            {
                _suppressCollectionChanged = false;
            }

            OnCollectionChangedMultiItem(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
        }

        //override events to allow thread-safe changes
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                lock (_collectionChangedLock)
                {
                    _collectionChangedHandlers.Add(value);
                    base.CollectionChanged += value;
                }
            }
            remove
            {
                lock (_collectionChangedLock)
                {
                    _collectionChangedHandlers.Remove(value);
                    base.CollectionChanged -= value;
                }
            }
        }

        protected override event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                lock (_propertyChangedLock)
                {
                    _propertyChangedHandlers.Add(value);
                    base.PropertyChanged += value;
                }
            }
            remove
            {
                lock (_propertyChangedLock)
                {
                    _propertyChangedHandlers.Remove(value);
                    base.PropertyChanged -= value;
                }
            }
        }

        //new functions
        protected virtual void OnCollectionChangedMultiItem(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler[] handlers;
                lock(_collectionChangedLock)
                    handlers = _collectionChangedHandlers.ToArray();

                foreach (var handler in handlers)
                {
                    //CollectionView does not support Add or Remove range operations, use Reset instead to not crash the app
                    NotifyCollectionChangedEventArgs eNew = handler.Target is System.ComponentModel.ICollectionView ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset) : e;

                    RaiseCollectionChangedThreadSafe(handler, eNew);
                }
            }
        }

        // This helper method will iterate over the given handler. If the target of the handler
        // is a DispatcherObject we check if we can access it on this thread by using CheckAccess
        // If this is possible we can directly forward the event. If not we use Dispatcher.Invoke
        // to raise the event. It this case no BlockReentrancy is needed since the thread is
        // changed by invoking.
        private void RaiseCollectionChangedThreadSafe(NotifyCollectionChangedEventHandler handler, NotifyCollectionChangedEventArgs e)
        {
            // Handlers with no target (static methods) or a non-dispatcher target run on the
            // calling thread. Invoke is synchronous, so the caller waits until the UI thread has
            // run the handler.
            var target = handler.Target as DispatcherObject;
            if (target != null && !target.CheckAccess())
            {
                target.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
            }
            else
            {
                handler(this, e);
            }
        }

        #endregion

        #region public methods
        //Code from http://stackoverflow.com/questions/3479052/observablecollectiont-performance-with-range-adds

        public void Add(IEnumerable<T> collectionToAdd)
        {
            if (ReferenceEquals(this, collectionToAdd))
            {
                //this is an identified edge-case - good programming practice!
                throw new InvalidOperationException("Adding a collection to itself would result in iterating over a collection as it is being modified.");
            }

            // Materialised once so the source is enumerated a single time and the same list is
            // reported in the event. An empty source raises nothing.
            var newItems = collectionToAdd.ToList();
            if (newItems.Count == 0)
                return;

            // Each Add(item) still raises its own Count and indexer property notifications; only
            // the collection events are merged.
            _suppressCollectionChanged = true;
            try
            {
                foreach (var item in newItems)
                    Add(item);
            }
            finally
            {
                _suppressCollectionChanged = false;
            }
            OnCollectionChangedMultiItem(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems));
        }

        public void Remove(IEnumerable<T> collectionToRemove)
        {
            if (ReferenceEquals(this, collectionToRemove))
            {
                //this is an identified edge-case - good programming practice!
                throw new InvalidOperationException("Removing a collection from itself would result in iterating over a collection as it is being modified.");
            }

            // Each entry removes one matching occurrence. Entries not in the collection are
            // skipped by Remove(item) and left out of the event.
            var removed = collectionToRemove.ToList();
            if (removed.Count == 0)
                return;

            _suppressCollectionChanged = true;
            try
            {
                removed = removed.Where(item => Remove(item)).ToList();
            }
            finally
            {
                _suppressCollectionChanged = false;
            }

            OnCollectionChangedMultiItem(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
        }
        #endregion
    }
}
