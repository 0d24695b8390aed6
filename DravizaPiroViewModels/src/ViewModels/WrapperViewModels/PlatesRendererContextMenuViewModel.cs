using System.Collections.ObjectModel;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// An entry of the deck's context menu, with its sub-entries (a null one is a separator).
    /// </summary>
    public class PlatesRendererContextMenuViewModel : TreeNodeContextMenuViewModel
    {
        public PlatesRendererContextMenuViewModel()
        {
            IsEnabled = true;
        }

        public ReadOnlyCollection<PlatesRendererContextMenuViewModel> SubItems { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsChecked { get; set; }
    }
}
