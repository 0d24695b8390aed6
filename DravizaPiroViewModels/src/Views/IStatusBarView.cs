using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    /// <summary>
    /// The main window's status bar (part 010 exports it).
    /// </summary>
    public interface IStatusBarView : IView
    {
    }
}
