using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Waf.Applications;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.ApplicationCommands.Sound;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.Misc;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.Controllers
{
    /// <summary>
    /// The program's start: Initialize gives the application controller the dialogs and sounds of
    /// the user interface, creates the robot's command service and the main window's model; Run
    /// shows the main window and opens the project given on the command line.
    /// </summary>
    [Export]
    public class UseCaseController : Controller
    {
        private readonly CompositionContainer _container;
        private readonly IApplicationController _applicationController;
        private MainWindowViewModel _mainWindowViewModel;

        [ImportingConstructor]
        public UseCaseController(CompositionContainer container, IApplicationController applicationController)
        {
            _container = container;
            _applicationController = applicationController;
        }

        public void Initialize()
        {
            _applicationController.ShowErrorMessageDialogCommand = new ShowErrorMessageDialogApplicationCommand(_applicationController);
            _applicationController.ShowWarningMessageDialogCommand = new ShowWarningMessageDialogApplicationCommand(_applicationController);
            _applicationController.ShowInfoMessageDialogCommand = new ShowInfoMessageDialogApplicationCommand(_applicationController);
            _applicationController.ShowWarningMessageDialogWithTwoButtonsCommand = new ShowWarningMessageDialogWithTwoButtonsAppCmd(_applicationController);
            _applicationController.PlaySoundCommand = new PlaySoundApplicationCommand(_applicationController);

            // The command service starts a run when the start command reports Ok, and the
            // execution controller follows continuous runs: both listen from the start on.
            _container.GetExportedValue<IRobotCommandService>();
            _container.GetExportedValue<RobotExecutionControllerViewModel>();

            _mainWindowViewModel = _container.GetExportedValue<MainWindowViewModel>();
        }

        public void Run(string projectPath)
        {
            ((IMainWindowView)_mainWindowViewModel.View).Show();
            if (string.IsNullOrEmpty(projectPath))
            {
                return;
            }
            try
            {
                _applicationController.LoadProject(projectPath);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
