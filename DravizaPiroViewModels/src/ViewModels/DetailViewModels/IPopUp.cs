/*
 * Contract for a pop-up detail view model that can be closed.
 */
namespace Draviza.Piro.ViewModels.ViewModels.DetailViewModels
{
    public interface IPopUp
    {
        void Close();
    }
}
