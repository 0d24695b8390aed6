using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.Dialogs
{
    /// <summary>
    /// A warning with three buttons, shown over the main window; the clicked button is written back
    /// into the info's ButtonClicked. When the info has a Button3Clicked handler, button 3 calls it
    /// and the dialog stays open for the other answers.
    /// </summary>
    public class WarningMessageDialogWithThreeButtonsViewModel : ViewModel<IWarningMessageDialogWithThreeButtonsView>
    {
        public WarningMessageDialogWithThreeButtonsViewModel(IWarningMessageDialogWithThreeButtonsView view, IApplicationController appCtrl) : base(view)
        {
            Button1Command = new DelegateCommand(() => Answer(ButtonClicked.Button1));
            Button2Command = new DelegateCommand(() => Answer(ButtonClicked.Button2));
            Button3Command = new DelegateCommand(Button3);
        }

        public WarningMessageDialogWithThreeButtonsInfo WarningMessageDialogInfo { get; set; }

        public ICommand Button1Command { get; private set; }

        public ICommand Button2Command { get; private set; }

        public ICommand Button3Command { get; private set; }

        public void ShowDialog()
        {
            ViewCore.ShowDialog(ApplicationContext.Context().CompositionContainer.GetExportedValueOrDefault<IMainWindowView>());
        }

        private void Button3()
        {
            if (WarningMessageDialogInfo.Button3Clicked == null)
            {
                Answer(ButtonClicked.Button3);
                return;
            }
            WarningMessageDialogInfo.Button3Clicked(WarningMessageDialogInfo);
            // The handler may have changed the dialog, e.g. disabled button 3.
            RaisePropertyChanged("WarningMessageDialogInfo");
        }

        private void Answer(ButtonClicked button)
        {
            WarningMessageDialogInfo.ButtonClicked = button;
            ViewCore.Close();
        }
    }
}
