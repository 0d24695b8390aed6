/*
 * Handles the selection of a functional area by adding the currently selected positions to it.
 * Reaction areas pass an extra gate. If any fluid plate on the current robot's base plate already
 * holds non-sticky reactions, the user must confirm a Yes/No warning before the positions are
 * added. Declining leaves the project unchanged.
 */
using System;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.MessageDialogInfos;


namespace Draviza.Piro.ViewModels.ApplicationCommands
{
  public class FunctionalAreaSelectedApplicationCommand : ApplicationCommandBase
  {
    public FunctionalAreaSelectedApplicationCommand(IApplicationController appCtrl) : base(appCtrl) { }

    public override void Execute(object parameter)
    {
      CheckCanExecute(parameter);
      FunctionalArea funcArea = parameter as FunctionalArea;
      if (funcArea == null)
      {
        return;
      }

      // Other area types skip the confirmation; the check runs only for a ReactionArea.
      if (funcArea is ReactionArea && !ShouldAllowCreationOfReactionArea())
      {
        return;
      }

      _applicationController.AddSelectedPositionsToFunctionalArea(parameter as FunctionalArea);
    }


    /// <summary>
    /// Returns at the first fluid plate with non-sticky reactions, so the dialog appears at most
    /// once. For example, with three plates where only the second has such reactions, the answer
    /// given there decides and the third plate is never checked. With no such plate, true is
    /// returned without asking.
    /// </summary>
    private Boolean ShouldAllowCreationOfReactionArea()
    {
      var plates = _applicationController.GetCurrentProject().Robot.BasePlate.Plates;
      var fluidPlates = plates.Where(p => p is FluidPlate).Select(p => p as FluidPlate).ToList();

      foreach (var plate in fluidPlates)
      {
        //if this plate contains any non sticky reactions, we want to generate the warning about 
        //possible sample rearrangement
        if(plate.HasNonStickyReactions())
        {
          var moduleText = new ModuleTexts("Piro", "FunctionalAreaSelectedApplicationCommand");
          String dialogMessage =
            moduleText.GetText("ReactionAreaExists_Rearrange",
                               "You are going to add a reaction area to plate(s) already containing reactions. This can rearrange the samples within the reaction area. Do you want to continue?");

          String yesBtn = moduleText.GetText("YesBtnLbl", "Yes");
          String noBtn = moduleText.GetText("NoBtnLbl", "No");

          WarningMessageDialogWithTwoButtonsInfo infos = 
            new WarningMessageDialogWithTwoButtonsInfo(dialogMessage, yesBtn, noBtn);

          _applicationController.ShowWarningMessageDialogWithTwoButtons(infos);
          // The left button carries the "Yes" label: only it lets the reaction area be added.
          if (infos.ButtonClicked == ButtonClicked.Button1) return true;
          return false;

        }
      }

      return true;
    }
  }
}
