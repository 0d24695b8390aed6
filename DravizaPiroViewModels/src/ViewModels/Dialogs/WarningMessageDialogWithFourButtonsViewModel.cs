/*
 * The caller sets WarningMessageDialogWithFourButtonsInfo, calls ShowDialog, and reads
 * ButtonClicked from its own reference to that info once the dialog has closed. Each of the four
 * commands goes through Answer, which records its button and closes the view, so any button both
 * answers and ends the dialog.
 */
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.Dialogs
{
    /// <summary>
    /// A warning with four buttons, shown over the main window; the clicked button is written back
    /// into the info's ButtonClicked.
    /// </summary>
    public class WarningMessageDialogWithFourButtonsViewModel : ViewModel<IWarningMessageDialogWithFourButtonsView>
    {
        public WarningMessageDialogWithFourButtonsViewModel(IWarningMessageDialogWithFourButtonsView view, IApplicationController appCtrl) : base(view)
        {
            // Each lambda carries a fixed ButtonClicked value, so all four buttons share one
            // Answer path and differ only in the value written.
            Button1Command = new DelegateCommand(() => Answer(ButtonClicked.Button1));
            Button2Command = new DelegateCommand(() => Answer(ButtonClicked.Button2));
            Button3Command = new DelegateCommand(() => Answer(ButtonClicked.Button3));
            Button4Command = new DelegateCommand(() => Answer(ButtonClicked.Button4));
        }

        /// <summary>
        /// Must be set before a button is clicked, because Answer writes into this object rather
        /// than into a field of the view model.
        /// </summary>
        public WarningMessageDialogWithFourButtonsInfo WarningMessageDialogInfo { get; set; }

        public ICommand Button1Command { get; private set; }

        public ICommand Button2Command { get; private set; }

        public ICommand Button3Command { get; private set; }

        public ICommand Button4Command { get; private set; }

        public void ShowDialog()
        {
            // GetExportedValueOrDefault returns null when no main window view is exported, so the
            // owner can be null.
            ViewCore.ShowDialog(ApplicationContext.Context().CompositionContainer.GetExportedValueOrDefault<IMainWindowView>());
        }

        private void Answer(ButtonClicked button)
        {
            // The answer is written before the view closes, so it is already in the info when the
            // window is gone.
            WarningMessageDialogInfo.ButtonClicked = button;
            ViewCore.Close();
        }
    }
}
