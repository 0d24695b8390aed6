/*
 * WAF view contract for a progress dialog that exposes its WPF ProgressBar control. It is shown
 * over an owner, can be closed, and can be told through Finished that the work is done.
 */
using System.Windows.Controls;
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.ProgressBar
{
    public interface IProgressBarView : IView
    {
        bool? ShowDialog(object owner);
        void Close();
        System.Windows.Controls.ProgressBar ProgressBar
        {
            get;
        }
        void Finished();
    }
}
