/*
 * Sets the state of the selected tips through the undo manager, and is enabled only when the
 * selection is made up of tips, tip plates or tip areas. Both Execute and CanExecute catch
 * exceptions and show them in an error dialog instead of letting them escape.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Common.Utils;
using Draviza.Piro.ViewModels.ViewModels;


namespace Draviza.Piro.ViewModels.ApplicationCommands
{
   public class TipsMarkAvailableUnavailableApplicationCommand : ApplicationCommandBase
   {
      public TipsMarkAvailableUnavailableApplicationCommand(IApplicationController appCtrl)
         :base(appCtrl)
      {
      }


      public override void Execute(object parameter)
      {
         CheckCanExecute(parameter);
         // The command parameter is expected to be a boxed TipState. It becomes the state that
         // TipsSetStateCommand applies.
         TipState state = (TipState)parameter;
         TipsSetStateCommand tipsSetStateCommand = new TipsSetStateCommand(state, _applicationController);
         try
         {
            // The command runs through the singleton undo manager rather than directly, so the
            // state change goes through it.
            CUndoManager.GetInstance().Execute(tipsSetStateCommand);
         }
         catch (Exception ex)
         {
            _applicationController.ShowErrorMessageDialog(ex.Message, ex);
         }
      }


      public override bool CanExecute(object parameter)
      {
         try
         {
            ApplicationContext context = ApplicationContext.Context();
            PlatesViewModel platesViewModel = context.CompositionContainer.GetExportedValue<PlatesViewModel>();
            // Any one of three conditions enables the command: the plates view reports that only
            // tips are selected, every selected item is a TipPlate, or every selected item is a
            // TipArea.
            if (platesViewModel.AreOnlyTipsSelected || _applicationController.SelectedItems.ContainsOnly(typeof(TipPlate))
                || _applicationController.SelectedItems.ContainsOnly(typeof(TipArea)))
            {
               return true;
            }
            return false;
         }
         catch (Exception ex)
         {
            _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            return false;
         }
      }
   }
}
