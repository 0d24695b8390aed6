using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Draviza.Common.Utils
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: its change events are raised on
    /// the synchronization context (the UI thread) it was created on, so a bound view can follow.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseOnCreatingThread(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaiseOnCreatingThread(() => base.OnPropertyChanged(e));
        }

        private void RaiseOnCreatingThread(System.Action raise)
        {
            if (_synchronizationContext == null || SynchronizationContext.Current == _synchronizationContext)
            {
                raise();
            }
            else
            {
                _synchronizationContext.Send(state => raise(), null);
            }
        }
    }
}
