/*
 * The plates view control, exported through MEF as IPlatesView. Setting its ViewModel also makes
 * that view model the DataContext of the ctxtMenu element.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Draviza.Piro.ViewModels.Views;
using System.Waf.Applications;

namespace Draviza.Piro.Presentation.Views.ShellWindow
{
    [Export(typeof(IPlatesView))]
    public partial class PlatesView : UserControl, IPlatesView
    {
        private ViewModel _viewModel;

        public PlatesView()
        {
            InitializeComponent();

        }

        public ViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // ctxtMenu gets the view model directly, separately from the DataContext assigned
                // through IView.DataContext below.
                ctxtMenu.DataContext = _viewModel;
            }
        }

        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}
