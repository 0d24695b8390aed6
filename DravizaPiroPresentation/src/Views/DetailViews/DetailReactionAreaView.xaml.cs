using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.Presentation.UndoableCommands;
using Draviza.Piro.ViewModels;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// Interaction logic for DetailReactionAreaView.xaml
    /// </summary>
    [Export(typeof (IDetailReactionAreaView))]
    public partial class DetailReactionAreaView : UserControl, IDetailReactionAreaView
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DetailReactionAreaView"/> class.
        /// </summary>
        public DetailReactionAreaView()
        {
            this.InitializeComponent();
        }
        #endregion
        /// <summary>
        /// Data_grid_rows the selected bring into view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            // Wired through the RowStyle of dgrReactions, so every selected row is scrolled into
            // view.
            try
            {
                DataGridRow row = args.OriginalSource as DataGridRow;
                row.BringIntoView();
            }
            catch (Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                IApplicationController controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reactions the area_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void tbcReactionArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only an ObjectDisposedException thrown outside the inner try, while resolving the
            // controller or showing the dialog, reaches the outer catch.
            try
            {
                // Resolved before the inner try so its catch can report errors through the
                // controller.
                var container = ApplicationContext.Context().CompositionContainer;
                IApplicationController controller = container.GetExportedValue<IApplicationController>();
                try
                {
                    // SelectionChanged bubbles up from the combo boxes and the data grid inside
                    // the tabs; the TabItem casts let only real tab switches through.
                    TabItem removedTab = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] as TabItem : null;
                    TabItem selectedTab = (e.AddedItems.Count > 0) ? e.AddedItems[0] as TabItem : null;
                    // The first selection has no removed tab, so it is never recorded as a step.
                    if (removedTab != null && selectedTab != null)
                    {
                        // Selection changes made while the undo manager is running an action are
                        // not recorded a second time.
                        if (!CUndoManager.GetInstance().DuringAction)
                        {
                            var switchTabCommand = new SwitchTabCommand(removedTab, selectedTab, tbcReactionArea);
                            CUndoManager.GetInstance().Execute(switchTabCommand);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures while building or executing the tab command are shown to the user.
                    controller.ShowErrorMessageDialog(ex.Message, ex);
                }
            } // dont know why this exception is happening - maybe caused by other undo/redo events - anyway, let's ignore it
            catch (ObjectDisposedException)
            {
                // nothing
            }
        }
    }
}
