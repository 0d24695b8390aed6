/*
 * Code-behind for a project detail view, exported through MEF, that switches between a narrow
 * layout and a wide layout each time its grid is resized.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews.Project
{
    /// <summary>
    /// Interaction logic for DetailProjectView.xaml
    /// </summary>
    [Export(typeof(IDetailProjectView))]
    public partial class DetailProjectView : UserControl, IDetailProjectView
    {
        #region constructor

        public DetailProjectView()
        {
            InitializeComponent();
        }
        #endregion
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The choice uses the tab control's width, not the grid's. For example, at 300 the
            // first column is fixed at 90 and a horizontal scroll bar appears, while at 321 the
            // column is star-sized and horizontal scrolling is disabled.
            if (projectTabControl.ActualWidth <= 320.0)
            {
                scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                firstColumn.Width = new GridLength(90.0);
            }
            else
            {
                scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                firstColumn.Width = new GridLength(1.0, GridUnitType.Star);
            }
        }
    }
}
