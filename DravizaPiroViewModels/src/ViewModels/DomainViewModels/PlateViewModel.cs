using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels.DomainViewModels
{
    /// <summary>
    /// A plate in a list to choose from, shown by its name.
    /// </summary>
    public class PlateViewModel : ViewModelBase
    {
        public PlateViewModel(Plate plate)
        {
            _wrappedObject = plate;
        }

        public Plate Plate
        {
            get { return (Plate)_wrappedObject; }
        }

        public string DisplayName
        {
            get { return _wrappedObject.DisplayName; }
        }
    }
}
