using Draviza.Piro.AppController.ImportFilters.Interfaces;

namespace Draviza.Piro.ViewModels.ViewModels.MenuItemViewModels
{
    /// <summary>
    /// An entry of the main window's sample import menu: one import filter, by its name and icon;
    /// the sample import command answers only to entries of this kind.
    /// </summary>
    public class ImportFilterMenuViewModel : ViewModelBase
    {
        public ImportFilterMenuViewModel(IImportFilter filter)
        {
            Filter = filter;
        }

        public IImportFilter Filter { get; private set; }

        public string DisplayName
        {
            get { return Filter.FilterName; }
        }

        public string ImageSource
        {
            get { return Filter.ImageSource; }
        }
    }
}
