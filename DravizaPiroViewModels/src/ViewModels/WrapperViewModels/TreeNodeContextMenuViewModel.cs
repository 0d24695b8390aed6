using System.Windows.Controls;
using System.Windows.Input;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// One entry of a context menu; DisplayName holds the key of its text.
    /// </summary>
    public class TreeNodeContextMenuViewModel
    {
        public string DisplayName { get; set; }

        public Image Icon { get; set; }

        public int ImageHeight { get; set; }

        public int ImageWidth { get; set; }

        public bool IsCheckable { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }
}
