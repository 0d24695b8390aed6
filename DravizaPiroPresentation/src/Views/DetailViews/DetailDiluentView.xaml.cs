/*
 * Code-behind for a MEF-exported detail control that lets only one of its two well lists hold a
 * selection: focusing the unassigned-wells tree clears the assigned list, and a mouse press on the
 * assigned list clears the tree.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Draviza.Piro.Presentation.Views.DetailViews;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
	/// <summary>
	/// Interaction logic for DetailDiluentView.xaml
	/// </summary>
	[Export(typeof(IDetailDiluentView))]
	public partial class DetailDiluentView : UserControl, IDetailDiluentView
	{
		public DetailDiluentView()
		{
			this.InitializeComponent();
		}

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

		private void unassignedWellsTreeView_GotFocus(object sender, RoutedEventArgs e)
		{
			assignedWellsListBox.SelectedItem = null;
		}

		/// <summary>
		/// The preview event fires before the list box selects the clicked item.
		/// </summary>
		private void assignedWellsListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			unassignedWellsTreeView.UnselectAll();
		}
	}
}
