/*
 * A WPF user control, exported through MEF as IDetailStorageView, that handles two UI events. When
 * the reaction tab control switches tabs, it clears item highlights and runs the switch through
 * the undo manager as a command. When a data grid row is selected, it scrolls that row into view.
 * Each handler fetches the application controller from the shared composition container when it
 * runs. Any exception goes to the controller's error dialog instead of propagating.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Presentation.UndoableCommands;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
	/// <summary>
	/// Interaction logic for DetailStorageView.xaml
	/// </summary>
	[Export(typeof(IDetailStorageView))]
	public partial class DetailStorageView : UserControl, IDetailStorageView
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public DetailStorageView()
		{
			this.InitializeComponent();
		}

		#endregion

        private void tbcReaction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                TabItem tabItemRemoved = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as TabItem : null;
                TabItem tabItemAdded = e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null;
                // Nothing happens unless there is both a previously selected tab and a newly
                // selected one. A selection with no removed item, such as the first selection when
                // the control loads, is ignored.
                if (tabItemRemoved != null && tabItemAdded != null)
                {
                    // No command is created while the undo manager reports DuringAction. A tab
                    // change made during an undo or redo action therefore does not record another
                    // switch.
                    if (!CUndoManager.GetInstance().DuringAction)
                    {
                        // Get app controller
                        var applicationContext = ApplicationContext.Context();
                        var appController = applicationContext.CompositionContainer.GetExportedValue<IApplicationController>();

                        // Clear highlighted items, but not highlighted PositionContainers            
	                    appController.ClearHighlightedItems();
                        appController.NotifyDataChanged(DataChangedEvents.RefreshHighlightedPositions, false);

                        // The cast in the loop expects every grid item to be a
                        // PositionListItemViewModel. Any other item type throws, and the catch
                        // below reports it.
                        foreach (PositionListItemViewModel positionListItemViewModel in grdPositions.Items)
                        {
                            positionListItemViewModel.IsHighlighted = false;
                        }

                        var switchTabCommand = new SwitchTabCommand(tabItemRemoved, tabItemAdded, tbcReaction);
                        // By the time this runs, WPF has already changed the selection. The
                        // command gets both tabs and the tab control, and executing it through the
                        // undo manager records the switch.
                        CUndoManager.GetInstance().Execute(switchTabCommand);
                    }
                }
            }
            catch (Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;
                IApplicationController appController = container.GetExportedValue<IApplicationController>();
                appController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

		public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
		{
			try
			{
				// OriginalSource is the element that raised the routed event. Only a DataGridRow
				// source can be scrolled into view; any other source leaves row null, and the
				// resulting exception ends in the error dialog.
				var row = args.OriginalSource as DataGridRow;
				row.BringIntoView();
			}
			catch (Exception ex)
			{
				CompositionContainer container = ApplicationContext.Context().CompositionContainer;
				IApplicationController appController = container.GetExportedValue<IApplicationController>();
				appController.ShowErrorMessageDialog(ex.Message, ex);
			}
		}

	}
}
