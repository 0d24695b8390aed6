// Stands in for WAF's System.Waf.Applications.ViewModel (not served): a view model that sets itself as its view's data context.
using System.Threading;
using System.Waf.Foundation;
using System.Windows.Threading;

namespace System.Waf.Applications
{
    public abstract class ViewModel : Model
    {
        private readonly IView _view;

        protected ViewModel(IView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            _view = view;
            // On a UI thread the view gets its data context once the view model is built (its
            // constructor may still set commands the view binds); elsewhere at once.
            if (SynchronizationContext.Current is DispatcherSynchronizationContext)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => _view.DataContext = this));
            }
            else
            {
                _view.DataContext = this;
            }
        }

        public object View
        {
            get { return _view; }
        }
    }

    public abstract class ViewModel<TView> : ViewModel where TView : IView
    {
        private readonly TView _view;

        protected ViewModel(TView view) : base(view)
        {
            _view = view;
        }

        protected TView ViewCore
        {
            get { return _view; }
        }
    }
}
