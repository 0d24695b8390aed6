using System.ComponentModel.Composition;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.StatusBar
{
    /// <summary>
    /// The status bar (the code-behind of StatusBarView.g.cs).
    /// </summary>
    [Export(typeof(IStatusBarView))]
    public partial class StatusBarView : UserControl, IStatusBarView
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
