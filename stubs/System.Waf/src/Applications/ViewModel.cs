// Stands in for WAF's System.Waf.Applications.ViewModel (not served): a view model that sets itself as its view's data context.
using System.Waf.Foundation;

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
            _view.DataContext = this;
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
