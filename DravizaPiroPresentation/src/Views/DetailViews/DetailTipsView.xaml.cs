/*
 * A view exported through MEF so a container can supply it wherever an IDetailTipsView is
 * imported; its code only loads its markup.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// The tip racks of the deck.
    /// </summary>
    [Export(typeof(IDetailTipsView))]
    public partial class DetailTipsView : UserControl, IDetailTipsView
    {
        public DetailTipsView()
        {
            // Builds the controls declared in the view's XAML; without this call the window part
            // would stay empty.
            InitializeComponent();
        }
    }
}
