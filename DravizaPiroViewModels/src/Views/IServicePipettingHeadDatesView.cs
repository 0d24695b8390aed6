/*
 * WAF view contract for the pipetting head dates service dialog, shown over an owner and closable.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    public interface IServicePipettingHeadDatesView : IView
    {
        void ShowDialog(object owner);
        void Close();
    }
}
