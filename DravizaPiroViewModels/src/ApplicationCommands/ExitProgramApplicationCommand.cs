/*
 * Closes the main window, which it looks up in the composition container through its
 * IMainWindowView export.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.Domain;
using System.ComponentModel.Composition.Hosting;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class ExitProgramApplicationCommand : ApplicationCommandBase
    {

        public ExitProgramApplicationCommand(IApplicationController appCtrl) : base(appCtrl) { }

        public ExitProgramApplicationCommand() { }

        public override void Execute(object parameter)
        {
            // CheckCanExecute sits outside the try, so anything it throws propagates to the
            // caller; lookup or Close failures get the error dialog instead.
            CheckCanExecute(parameter);
            try
            {
                CompositionContainer cc = ApplicationContext.Context().CompositionContainer;
                IMainWindowView mainD = cc.GetExportedValue<IMainWindowView>();
                mainD.Close();
            }
            catch (Exception e) { _applicationController.ShowErrorMessageDialog(e.Message, e); }
        }
    }
}
