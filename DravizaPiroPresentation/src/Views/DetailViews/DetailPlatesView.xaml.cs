using System.ComponentModel.Composition;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// The plates of the deck (the code-behind of DetailPlatesView.g.cs).
    /// </summary>
    [Export(typeof(IDetailPlatesView))]
    public partial class DetailPlatesView : UserControl, IDetailPlatesView
    {
        public DetailPlatesView()
        {
            InitializeComponent();
        }
    }
}
