/*
 * WAF view contract for defining a template password, shown over an owner with a nullable result.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.Dialogs
{
    public interface ITemplateDefinePasswordView : IView
    {
        bool? ShowDialog(object owner);
        void Close();
    }
}
