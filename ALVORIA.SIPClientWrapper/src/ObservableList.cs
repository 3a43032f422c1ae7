/*
 * Raises collection-change notifications so that a subscriber whose target is a WPF dispatcher
 * object is called on that object's thread. The overridden event keeps its own handler list, and
 * OnCollectionChanged walks it one delegate at a time while reentrant changes are blocked.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace ALVORIA.SIPClientWrapper
{
    public class ObservableList<T> : ObservableCollection<T>
    {
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler eventHandler = this.CollectionChanged;
                if (eventHandler == null)
                    return;
                foreach (NotifyCollectionChangedEventHandler @delegate in eventHandler.GetInvocationList())
                {
                    DispatcherObject target = @delegate.Target as DispatcherObject;
                    // Handlers queued with BeginInvoke run later, after the reentrancy block is
                    // released. Static handlers and non-dispatcher targets run inline on the
                    // calling thread.
                    if (target != null && !target.CheckAccess())
                        target.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, @delegate, this, new object[1]
                        {
              e
                        });
                    else
                        @delegate(this, e);
                }
            }
        }
    }
}
