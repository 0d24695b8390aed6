/*
 * WAF view contract for the navigation view, which holds its NavigationViewModel as a settable
 * property.
 */
using System.Waf.Applications;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.Views
{
    public interface INavigationView : IView
    {
        NavigationViewModel ViewModel
        {
            get;
            set;
        }
    }
}
