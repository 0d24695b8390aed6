/*
 * WAF view contract for the pre-run report dialog, shown over an owner with a nullable result.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.Robot
{
    public interface IPreRunReportShowView : IView
    {
        bool? ShowDialog(object owner);
        void Close();
    }
}
