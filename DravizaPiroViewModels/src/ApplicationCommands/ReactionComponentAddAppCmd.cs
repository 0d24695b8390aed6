/*
 * Adds a new component to the single reaction definition selected in the application controller.
 * The creation runs through the undo manager, and the source of the newest component is then
 * highlighted. CanExecute applies the same selection rule and also requires the reaction to sit in
 * a reaction area with at least one source it accepts. Failures in either method are shown in the
 * error dialog, and CanExecute then reports false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
  public class ReactionComponentAddAppCmd : ApplicationCommandBase
  {
    private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ReactionComponentAddAppCmd");

    public ReactionComponentAddAppCmd(IApplicationController appCtrl) : base(appCtrl) { }


    public override void Execute(Object parameter)
    {
      CheckCanExecute(parameter);
      try
      {
        // Zero or several selected items, or a single item that is not a ReactionDefinition, abort
        // with an ApplicationException that the catch below turns into an error dialog.
        if ((_applicationController.SelectedItems.Count != 1) ||
            !(_applicationController.SelectedItems[0] is ReactionDefinition))
        {
          throw new ApplicationException(_moduleTexts.GetText("ErrReactionNotSelected","Exactly one reaction must be selected in the Application Controller!"));
        }
        ReactionDefinition reaction = _applicationController.SelectedItems[0] as ReactionDefinition;
        var cmd = new ReactionComponentCreateCommand(_applicationController, reaction, true);
        CUndoManager.GetInstance().Execute(cmd);

        // Takes the last entry of Components as the one just added; the highlight is skipped when
        // that entry is not a ReactionComponent.
        var reactionComp = reaction.Components.LastOrDefault() as ReactionComponent;
        if(reactionComp != null)
          _applicationController.ActionHighlightItemWithoutUndo(reactionComp.Source as ModelBase);
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
      }
    }


    public override Boolean CanExecute(Object parameter)
    {
      try
      {
        if (!_applicationController.IsEnabledForCurrentRobotState) return false;

        if (!ViewModels.RobotStateToUIBehavior.Instance.IsEnabled) return false;

        if (_applicationController.SelectedItems.Count == 1 && 
          _applicationController.SelectedItems[0] is ReactionDefinition)
        {
          ReactionDefinition reaction = _applicationController.SelectedItems[0] as ReactionDefinition;
          ReactionArea area = reaction.ContentArea as ReactionArea;
          if (area == null)
          {
            return false;
          }

          // Sticky reactions that allow mix dispensation without samples need only one valid
          // reaction source; sample sources are not considered on this path.
          if(reaction != null && reaction.IsSticky && reaction.ShouldAllowMixDispensationWithoutSamples)
          {
            bool atLeastOneSourceIsValid = false;

            foreach (var reactionSource in area.ReactionSources)
            {
              if (reaction.IsSourceValid(reactionSource))
              {
                atLeastOneSourceIsValid = true;
                break;
              }
            }

            return atLeastOneSourceIsValid;
          }

          // A reaction with no components yet is allowed as soon as the area has any sample
          // source, without validating it.
          if (reaction.Components.Count == 0)
          {
            return area.SampleSources.Count > 0;
          }

          bool atLeastOneSampleIsValid = false;
          // Reaction sources are checked first, then sample sources. For example, with no valid
          // reaction source but one valid sample source, the loop still finds it and returns true.
          var transports = area.ReactionSources.Select(s => s).ToList();
          transports.AddRange(area.SampleSources.Select(s => s));
          
          foreach(var transport in transports)
          {
            if(reaction.IsSourceValid(transport))
            {
              atLeastOneSampleIsValid = true;
              break;
            }
          }

          return atLeastOneSampleIsValid;
        }

        return false;
      }
      catch (Exception e)
      {
        _applicationController.ShowErrorMessageDialog(e.Message, e);
        return false;
      }
    }
  }
}
