using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
  /// <summary>
  /// Command to update the properties of a dilution.
  /// </summary>
  public class DilutionDefinitionUpdatePropertiesUCmd : CUndoableCommand
  {
    /// <summary>
    /// The dilution itself which should be updated.
    /// </summary>
    protected DilutionBase _dilutionBase;
    /// <summary>
    /// The cloned previous settings.
    /// </summary>
    protected DilutionBase _clonedPreviousSettingsDilutionBase;
    /// <summary>
    /// Dilution which should be retored after possible redo
    /// </summary>
    protected DilutionBase _clonedForRedoDilutionBase;
    /// <summary>
    /// The current application controller.
    /// </summary>
    protected IApplicationController _applicationController;
    /// <summary>
    /// Command to store current reaction definitions.
    /// </summary>
    protected ReactionDefinitionsStoreCommand _reactionDefinitionsStoreCommand;
    /// <summary>
    /// Whether position sorting should be invoked when updated.
    /// </summary>
    protected bool _shouldPerformPositionSorting;
    /// <summary>
    /// Whether the reaction area should be restored. (if it already exists)
    /// </summary>
    protected bool _shouldRestoreReactionArea;

    /// <summary>
    /// Initializes a new instance of the <see cref="DilutionDefinitionUpdatePropertiesUCmd"/> class.
    /// </summary>
    /// <param name="dilutionBase">The dilution base to update.</param>
    /// <param name="clonedPreviousSettingsDilutionBase">The cloned previous settings.</param>
    /// <param name="appCtrl">The application controller.</param>
    public DilutionDefinitionUpdatePropertiesUCmd(DilutionBase dilutionBase, DilutionBase clonedPreviousSettingsDilutionBase, IApplicationController appCtrl)
    {
      // The object given as dilutionBase is taken to already hold the new settings.
      // clonedPreviousSettingsDilutionBase holds the state that undo returns to.
      _dilutionBase = dilutionBase;
      _clonedPreviousSettingsDilutionBase = clonedPreviousSettingsDilutionBase;
      // The clone is taken at construction, so redo reapplies the settings as they were when the
      // command was created, not any later edits.
      _clonedForRedoDilutionBase = dilutionBase.Clone() as DilutionBase;
      _applicationController = appCtrl;

      _reactionDefinitionsStoreCommand = new ReactionDefinitionsStoreCommand(appCtrl);
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    public override void Execute()
    {
      // Store reaction definitions by default
      ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
      // Reaction definitions are stored only when a reaction area exists. The flag set here also
      // limits undo and redo to that case.
      if (reactionArea != null)
      {
        _reactionDefinitionsStoreCommand.Execute();
        _shouldRestoreReactionArea = true;
      }

      // Positions are re-sorted only when an orientation field changed and the orientation is
      // automatic. Manual orientation keeps the order as the user set it.
      if (_dilutionBase.HorizontalOrientation != _clonedPreviousSettingsDilutionBase.HorizontalOrientation ||
          _dilutionBase.VerticalOrientation != _clonedPreviousSettingsDilutionBase.VerticalOrientation ||
          _dilutionBase.Orientation != _clonedPreviousSettingsDilutionBase.Orientation ||
          _dilutionBase.IsManualOrientation != _clonedPreviousSettingsDilutionBase.IsManualOrientation)
      {
        if (!_dilutionBase.IsManualOrientation)
        {
          // Perform position sorting because orientation change can change the order of the targets.
          // Example: Dilution Matrix from targets=rows changed to targets=cols.
          _dilutionBase.PerformPositionSorting();
          _shouldPerformPositionSorting = true;
        }
      }

      DilutionArea dilutionArea = _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
      if (dilutionArea != null)
      {
        // Rearrange the dilution area should already reset the reactions if necessary!
        dilutionArea.RearrangePositions();
      }

      // The normalization area is rearranged only on Execute; undo and redo rearrange the dilution
      // area only.
      NormalizationArea normArea = _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
      if (normArea != null)
      {
        normArea.RearrangePositions();
      }
      
      if(reactionArea != null)
      {
        // No target given, reset the sample!
        reactionArea.RearrangePositions(null);
      }

      SendDataChangedEvent();
    }

    
    /// <summary>
    /// Executes for undo.
    /// </summary>
    public override void UndoExecute()
    {
      if (_shouldRestoreReactionArea)
      {
        _reactionDefinitionsStoreCommand.UndoExecute();
      }

      // Settings are restored after the reactions, and before sorting, so sorting uses the
      // previous orientation.
      _clonedPreviousSettingsDilutionBase.CopyTo(_dilutionBase);

      if (_shouldPerformPositionSorting)
      {
        _dilutionBase.PerformPositionSorting();
      }

      DilutionArea dilutionArea = _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
      if (dilutionArea != null)
      {
        // Rearrange the dilution area should already reset the reactions if necessary!
        dilutionArea.RearrangePositions();
      }

      SendDataChangedEvent();
    }

    /// <summary>
    /// Executes for redo.
    /// </summary>
    public override void RedoExecute()
    {
      // The new settings are copied back first, so the re-sort below uses them.
      _clonedForRedoDilutionBase.CopyTo(_dilutionBase);

      if (_shouldRestoreReactionArea)
      {
        // Restore reaction change -> rebuild pos group
        _reactionDefinitionsStoreCommand.RedoExecute();
      }

      if (_shouldPerformPositionSorting)
      {
        _dilutionBase.PerformPositionSorting();
      }

      DilutionArea dilutionArea = _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
      if (dilutionArea != null)
      {
        // Rearrange the dilution area should already reset the reactions if necessary!
        dilutionArea.RearrangePositions();
      }

      SendDataChangedEvent();
    }

    /// <summary>
    /// Sends the DataChangedEvent with DataChangedHint.DilutionUpdated.
    /// </summary>
    protected virtual void SendDataChangedEvent()
    {
      // Notify data changed
      if (ShouldNotify)
      {
        _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.DilutionUpdated, new List<object>() { _dilutionBase }, null, this);
      }
    }
  }
}
