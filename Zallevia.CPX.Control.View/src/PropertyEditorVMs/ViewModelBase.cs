/*
 * Provides a base for view models that raise property-change notifications, keeping all
 * subscribers in one delegate field that is updated without locks. Subscribing and unsubscribing
 * swap in a new delegate by compare-and-swap, and FirePropertyChanged invokes whichever delegate
 * is current.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler mPropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var handler = mPropertyChanged;
                PropertyChangedEventHandler prev;
                do
                {
                    prev = handler;
                    var updated = (PropertyChangedEventHandler) Delegate.Combine(prev, value);
                    // The field is set only if it still holds prev; if another thread changed it
                    // first, the returned value differs and the loop retries with it.
                    handler = Interlocked.CompareExchange(ref mPropertyChanged, updated, prev);
                } while (!ReferenceEquals(handler, prev));
            }
            remove
            {
                var handler = mPropertyChanged;
                PropertyChangedEventHandler prev;
                do
                {
                    prev = handler;
                    var updated = (PropertyChangedEventHandler) Delegate.Remove(prev, value);
                    handler = Interlocked.CompareExchange(ref mPropertyChanged, updated, prev);
                } while (!ReferenceEquals(handler, prev));
            }
        }

        protected void FirePropertyChanged(string propertyName)
        {
            // Reading into a local means a concurrent unsubscribe can't null the field between the
            // check and the call.
            var handler = mPropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
