namespace Draviza.Piro.ViewModels.ViewModels.MenuItemViewModels
{
    /// <summary>
    /// An entry of the main window's sample import menu; the sample import command answers only to
    /// entries of this kind.
    /// </summary>
    public class ImportFilterMenuViewModel : ViewModelBase
    {
    }
}
