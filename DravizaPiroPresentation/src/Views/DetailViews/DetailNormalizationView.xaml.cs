/*
 * Code-behind for a user control, exported through MEF, that turns each switch between its
 * normalisation tabs into a SwitchTabCommand run by the shared undo manager. A switch is recorded
 * only when it moves from one tab to another and the undo manager is not already inside an action.
 * Any exception is shown in an error dialog by the application controller, which is looked up from
 * the composition container.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.Presentation.UndoableCommands;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.Presentation.Views.DetailViews
{
    /// <summary>
    /// Interaction logic for DetailNormalisationView.xaml
    /// </summary>
    [Export(typeof(IDetailNormalizationView))]
    public partial class DetailNormalisationView : UserControl, IDetailNormalizationView
    {
        #region Fields
        private bool _isManualEditCommit;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DetailNormalisationView"/> class.
        /// </summary>
        public DetailNormalisationView()
        {
            this.InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Records a switch between the normalisation tabs as an undoable command.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void tbcNormalisation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          try
          {
              // Only the first removed and added items are read, and the as casts turn anything
              // that is not a TabItem into null. Such an event is then ignored, as is an initial
              // selection that has no removed item.
              TabItem removedTab = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] as TabItem : null;
              TabItem selectedTab = (e.AddedItems.Count > 0) ? e.AddedItems[0] as TabItem : null;
              if (removedTab != null && selectedTab != null)
              {
                  // A tab change made while the undo manager reports an action in progress, such
                  // as one caused by an undo or redo, is not run again as a new command.
                  if (!CUndoManager.GetInstance().DuringAction)
                  {
                      if (_isManualEditCommit == false)
                      {
                          _isManualEditCommit = true;
                          _isManualEditCommit = false;
                      }
                      // The command gets the old tab, the new tab and the tab control, so it has
                      // what it needs to restore either selection later.
                      var switchTabCommand = new SwitchTabCommand(removedTab, selectedTab, tbcNormalisation);
                      CUndoManager.GetInstance().Execute(switchTabCommand);
                  }
              }
          }
          catch (Exception ex)
          {
              // The application controller is resolved only when an error has to be reported.
              var container = ApplicationContext.Context().CompositionContainer;
              IApplicationController controller = container.GetExportedValue<IApplicationController>();
              controller.ShowErrorMessageDialog(ex.Message, ex);
          }
        }
    }
}
