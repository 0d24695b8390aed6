/*
 * WAF view contract for the error dialog with a move-home checkbox, shown over an owner window.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    public interface IErrorMessageDialogWithMoveHomeCheckboxView : IView
    {
        void ShowDialog(object owner);
    }
}
