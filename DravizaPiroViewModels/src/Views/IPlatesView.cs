/*
 * WAF view contract for the plates view, which holds any WAF ViewModel as its settable view model.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    public interface IPlatesView : IView
    {
        System.Waf.Applications.ViewModel ViewModel
        {
            get;
            set;
        }
    }
}
