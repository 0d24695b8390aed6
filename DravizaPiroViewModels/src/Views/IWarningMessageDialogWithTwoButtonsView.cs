/*
 * WAF view contract for a two-button warning dialog, shown over an owner and closable.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    public interface IWarningMessageDialogWithTwoButtonsView : IView
    {
        void ShowDialog(object owner);
        void Close();
    }
}
