using System.Waf.Applications;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A pane that shows one item of type T: the selected one. While no such item is selected
    /// (the pane is not shown) its values are not read again.
    /// </summary>
    public abstract class DetailItemViewModel<T> : DetailPaneViewModel where T : ModelBase
    {
        protected DetailItemViewModel(IView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            Refresh();
        }

        protected virtual T Item
        {
            get { return Selected<T>(); }
        }

        protected override void Refresh()
        {
            if (Item != null)
            {
                base.Refresh();
            }
        }
    }
}
