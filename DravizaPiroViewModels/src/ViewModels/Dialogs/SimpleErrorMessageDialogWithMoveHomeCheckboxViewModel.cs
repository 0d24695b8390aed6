using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.Dialogs
{
    /// <summary>
    /// An error message with the choice to move the robot head to its home position; OK closes the
    /// dialog and the caller reads the choice.
    /// </summary>
    public class SimpleErrorMessageDialogWithMoveHomeCheckboxViewModel : ViewModel<ISimpleErrorMessageDialogWithMoveHomeCheckboxView>
    {
        public SimpleErrorMessageDialogWithMoveHomeCheckboxViewModel(ISimpleErrorMessageDialogWithMoveHomeCheckboxView view) : base(view)
        {
            OkButtonCommand = new ShowSimpleErrorMessageDialogWithHomeCheckboxOkButtonAppCmd();
        }

        /// <summary>
        /// Bound with this view model as its parameter.
        /// </summary>
        public ICommand OkButtonCommand { get; private set; }

        public string ErrorMessage { get; set; }

        public bool IsMoveToHomePositionChecked { get; set; }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }
    }
}
