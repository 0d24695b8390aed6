/*
 * WAF view contract for the pause dialog box, shown over an owner and closable.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.Robot
{
    public interface IPauseDialogBoxView : IView
    {
        void ShowDialog(object owner);
        void Close();
    }
}
