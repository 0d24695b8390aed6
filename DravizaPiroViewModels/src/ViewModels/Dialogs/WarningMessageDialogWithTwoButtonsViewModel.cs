/*
 * Same flow as the four-button dialog with two buttons: the caller sets
 * WarningMessageDialogWithTwoButtonsInfo, shows the dialog and afterwards reads ButtonClicked from
 * the same info object.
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
    /// A warning with two buttons, shown over the main window; the clicked button is written back
    /// into the info's ButtonClicked.
    /// </summary>
    public class WarningMessageDialogWithTwoButtonsViewModel : ViewModel<IWarningMessageDialogWithTwoButtonsView>
    {
        public WarningMessageDialogWithTwoButtonsViewModel(IWarningMessageDialogWithTwoButtonsView view, IApplicationController appCtrl) : base(view)
        {
            // Both commands call Answer with a fixed value, so one click both records the choice
            // and closes the dialog.
            Button1Command = new DelegateCommand(() => Answer(ButtonClicked.Button1));
            Button2Command = new DelegateCommand(() => Answer(ButtonClicked.Button2));
        }

        public WarningMessageDialogWithTwoButtonsInfo WarningMessageDialogInfo { get; set; }

        public ICommand Button1Command { get; private set; }

        public ICommand Button2Command { get; private set; }

        public void ShowDialog()
        {
            // The owner comes from the composition container and is null if no main window view is
            // exported.
            ViewCore.ShowDialog(ApplicationContext.Context().CompositionContainer.GetExportedValueOrDefault<IMainWindowView>());
        }

        private void Answer(ButtonClicked button)
        {
            WarningMessageDialogInfo.ButtonClicked = button;
            ViewCore.Close();
        }
    }
}
