using System.Windows.Controls;
using Draviza.Common.UndoManager;

namespace Draviza.Piro.Presentation.UndoableCommands
{
    /// <summary>
    /// Undo entry for a tab change that has already happened on the TabControl. Undo and redo just
    /// reselect the stored tabs.
    /// </summary>
    public class SwitchTabCommand : CUndoableCommand
    {
        #region DataMembers

        protected readonly TabItem _deselectedTab;
        protected readonly TabItem _selectedTab;
        
        /// <summary>
        /// Held by reference, so undo and redo act on these exact tab instances.
        /// </summary>
        protected readonly TabControl _tbc;
        #endregion

        #region Constructor

        /// <summary>
        /// Create instance for switching between two tabs
        /// </summary>
        public SwitchTabCommand(TabItem deselctedTab, TabItem selectedTab, TabControl tbc)
        {
            _deselectedTab = deselctedTab;
            _selectedTab = selectedTab;
            _tbc = tbc;
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Executes the switch command
        /// </summary>
        public override void Execute()
        {
          //do nothing
        }

        /// <summary>
        /// Undo the switch by selecting the previous tab
        /// </summary>
        public override void UndoExecute()
        {
            _tbc.SelectedItem = _deselectedTab;
            
        }

        /// <summary>
        /// Redo the switch by selecting the new tab
        /// </summary>
        public override void RedoExecute()
        {
            _tbc.SelectedItem = _selectedTab;
        }
        #endregion
    }
}
