/*
 * The view of the detail pane that lists transports; it adds nothing to IView.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    public interface IDetailTransportsListView : IView
    {
    }
}
