/*
 * WAF view contract for the plate library dialog, shown over an owner with a nullable result.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.Plates
{
    public interface IPlateLibraryView : IView
    {
        bool? ShowDialog(object owner);
        void Close();
    }
}
