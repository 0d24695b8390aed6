using System.Waf.Applications;
using System.Windows;
using Draviza.Piro.ViewModels.Views.Plates;

namespace Draviza.Piro.ViewModels.ViewModels.Plates
{
    /// <summary>
    /// The plate library dialog: its plates (PlateViewModelWrapper) tell it when a flag changed,
    /// so the "all plates" boxes are read again.
    /// </summary>
    public class PlateLibraryViewModel : ViewModel<IPlateLibraryView>
    {
        public PlateLibraryViewModel(IPlateLibraryView view)
            : base(view)
        {
            IsActiveVisibility = Visibility.Visible;
        }

        public Visibility IsActiveVisibility { get; set; }

        public void RaiseActivateAllPlates()
        {
            RaisePropertyChanged("ActivateAllPlates");
        }

        public void RaiseFavoriteAllPlates()
        {
            RaisePropertyChanged("FavoriteAllPlates");
        }
    }
}
