/*
 * Removes positions from their functional areas, given either a mixed selection of plates,
 * positions, contents and whole areas or a plain list of positions, and makes the removal
 * undoable. Execute first strips reagent and diluent sources from all reactions, then expands each
 * selected item into positions and removes each one through RemovePositionFromFunctionalAreas,
 * which records the owning area and the well's content in two maps and queues reaction-removal
 * commands when an area empties. Empty areas still in the project are removed by
 * FunctionalAreaRemoveEmptyFromProject commands. UndoExecute replays these steps backwards from
 * the maps and command collections, so it relies on Execute having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.Texts;

namespace Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas
{
  /// <summary>
  /// Command to remove positions from functional areas.
  /// </summary>
  public class FunctionalAreaRemovePositionsCommand : CUndoableCommand
  {
    /// <summary>
    /// Selected items which should be removed.
    /// </summary>
    private ReadOnlyCollection<ModelBase> _selectedItems;

    /// <summary>
    /// The application controller
    /// </summary>
    private IApplicationController _appController;
    
    #region Fields (private)
    

    /// <summary>
    /// List of commands to remove positions from sticky reactions via <see cref="FunctionalAreaRemovePositionsFromStickyReactionCommand"/>.
    /// </summary>
    private List<FunctionalAreaRemovePositionsFromStickyReactionCommand> _areaRemoveFromStickyReactionsCmds = 
      new List<FunctionalAreaRemovePositionsFromStickyReactionCommand>();

    /// <summary>
    /// The module texts of the command.
    /// </summary>
    private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "FunctionalAreaRemoveFromPositionsCommand");

    /// <summary>
    /// Positisions which should be selected after execution. If it contains as least one element,
    /// the positions will be selected, otherwise the selected items will be re-selected.
    /// </summary>
    private List<Position> _positionsToSelectAfterExecution = new List<Position>();

    /// <summary>
    /// Remove source from all reactions undoable command collection.
    /// </summary>
    private CUndoableCommandCollection _removeSourceFromAllReactionsCollection = new CUndoableCommandCollection();

    /// <summary>
    /// Remove area from all reactions undoable command collection.
    /// </summary>
    private CUndoableCommandCollection _undoableCommandCollection = new CUndoableCommandCollection();

    /// <summary>
    /// Remove functional area from project collection (for removal, when empty).
    /// </summary>
    private CUndoableCommandCollection _removeAreaFromProjectCmdCollection = new CUndoableCommandCollection();

    //Used to re-create moved functional areas (via open/save without undo)
    internal Dictionary<ModelBase, FunctionalArea> _modelBaseToFunctionalAreasMap;
    /// <summary>
    /// Filled by RemovePositionFromFunctionalAreas with the content instance each well held before
    /// removal, keyed by its position; UndoExecute puts these instances back into the wells.
    /// </summary>
    internal Dictionary<Position, Content> _positionToContentMap;
    
    /// <summary>
    /// Suppress messages.
    /// </summary>
    private bool _suppressMessages;
    #endregion
    
    /// <summary>
    /// Select and deselect command to select the re-moved position and deselects the other items.
    /// </summary>
    private SelectAndDeselectItemCommand _selCmd;

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionalAreaRemovePositionsCommand"/> class.
    /// </summary>
    /// <param name="selectedItems">The selected items which should be removed.</param>
    public FunctionalAreaRemovePositionsCommand(ReadOnlyCollection<ModelBase> selectedItems, IApplicationController appController)
    {
      // The selection is kept as given; it is expanded into positions only when Execute runs.
      _selectedItems = selectedItems;
      _appController = appController;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionalAreaRemovePositionsCommand"/> class.
    /// Same as <see cref="FunctionalAreaRemovePositionsCommand(ReadOnlyCollection{ModelBase}, IApplicationController)"/> but with <see cref="Position"/> instead of <see cref="ModelBase"/> objects
    /// </summary>
    /// <param name="positionsToRemove">Positions which should be removed.</param>
    /// <param name="applicationController">The application controller.</param>
    public FunctionalAreaRemovePositionsCommand(ReadOnlyCollection<Position> positionsToRemove, IApplicationController applicationController)
    {
      // Wraps the positions as ModelBase items so both constructors feed the same Execute path.
      List<ModelBase> list = new List<ModelBase>();

      foreach (Position posi in positionsToRemove)
      {
        list.Add(posi);
      }
      
      _selectedItems = list.AsReadOnly();
      _appController = applicationController;
    }
    
    #region Properties (public)



    /// <summary>
    /// Gets/Sets the positions which should be selected after execution. If it contains as least one element,
    /// the positions will be selected, otherwise the selected items will be re-selected.
    /// </summary>
    public IEnumerable<Position> PositionsToSelectAfterRemoval
    {
      get { return _positionsToSelectAfterExecution; }
      set
      {
        // The setter copies the given positions into the existing list instead of keeping the
        // caller's sequence, so later changes by the caller have no effect.
        _positionsToSelectAfterExecution.Clear();
        _positionsToSelectAfterExecution.AddRange(value);
      }
    }
    #endregion

    /// <summary>
    /// Execute the command.
    /// </summary>
    public override void Execute()
    { 
      // These two collections are rebuilt on every Execute, so undo only replays what the latest
      // run did.
      _undoableCommandCollection = new CUndoableCommandCollection();
      _removeAreaFromProjectCmdCollection = new CUndoableCommandCollection();
      // Child commands stay silent; this command sends its own notifications at the end.
      _undoableCommandCollection.ShouldNotify = false;
      _removeAreaFromProjectCmdCollection.ShouldNotify = false;

      // True when a previous Execute already built the source-removal commands, so this run is a
      // redo and must replay them instead of creating new ones.
      bool cmdsExist = (_removeSourceFromAllReactionsCollection.Commands.Count > 0);

      ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd cmd;
      if (_removeSourceFromAllReactionsCollection.Commands.Count == 0)
      {
        // Only Reagent and Diluent items get a command that removes them as a source from all
        // reactions; every other item is skipped by the continue below.
        foreach (ModelBase modelBase in _selectedItems)
        {

          #region remove all fluid transports if a sample/excipent is removed
          if (modelBase is Reagent)
          {
            cmd = 
              new ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(modelBase as Reagent, _appController);
            _removeSourceFromAllReactionsCollection.AddCommand(cmd);
            cmd.ShouldNotify = false;
          }
          else if (modelBase is Diluent)
          {
            cmd = 
              new ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(modelBase as Diluent, _appController);
            _removeSourceFromAllReactionsCollection.AddCommand(cmd);
            cmd.ShouldNotify = false;
          }
          else
          {
            continue;
          }
          #endregion
          cmd.ShouldNotify = false;
          cmd.IsSampleGroup = false;
        }
      } //else... cmds exist, proceed next....

      if (_removeSourceFromAllReactionsCollection != null && _removeSourceFromAllReactionsCollection.Commands.Count > 0)
      {
        // Replaying with RedoExecute reuses the state recorded on the first run rather than
        // computing it again.
        if(cmdsExist)
          _removeSourceFromAllReactionsCollection.RedoExecute();
        else
          _removeSourceFromAllReactionsCollection.Execute();
      }

      _areaRemoveFromStickyReactionsCmds.Clear();

      _modelBaseToFunctionalAreasMap = new Dictionary<ModelBase, FunctionalArea>();
      _positionToContentMap = new Dictionary<Position, Content>();

      // Collects every position touched by the selection; it is passed along with the
      // FunctionalAreaRemoved notification.
      List<Position> posisToSelectAfterOperation = new List<Position>();

      foreach (ModelBase modelBase in _selectedItems)
      {
        List<ModelBase> posiList = new List<ModelBase>();

        // Expands the item into positions: a plate gives all its positions, a position or content
        // gives itself, and a functional area gives the positions of the matching area in the
        // current project.
        if(modelBase.IsPlate)
        {
          Plate plate = modelBase as Plate;
          posiList.AddRange(plate.Positions);
          posisToSelectAfterOperation.AddRange(plate.Positions);
        }
        else if (modelBase.IsPosition )
        {
          posiList.Add(modelBase);
          // For a content the position to report is the one of its well, not the content itself.
          if (modelBase is Content)
            posisToSelectAfterOperation.Add((modelBase as Content).Well.Position);
          else if (modelBase is Position)
            posisToSelectAfterOperation.Add(modelBase as Position);
        }
        else if (modelBase.IsFunctionalArea )
        {
          FunctionalArea area = modelBase as FunctionalArea;
          FunctionalArea areaToDel = _appController.GetCurrentProject().FindFunctionalArea(area);
          posiList.AddRange(areaToDel.Positions);
          posisToSelectAfterOperation.AddRange(areaToDel.Positions);
        }

        //Find the position, copy PositionGroups for the first one for restoration after removal
        foreach (ModelBase modelBasePosi in posiList)
        {
          FunctionalArea funcArea = null;
          
          // The owning area is read from the position, or for a content through its well's
          // position.
          if (modelBasePosi is Position)
            funcArea = (modelBasePosi as Position).FunctionalArea;
          else if (modelBasePosi is Content)
            funcArea = (modelBasePosi as Content).Well.Position.FunctionalArea;

          // A sample area whose last position would be removed while it still has position groups
          // is left alone: the user is warned and the loop moves on, so with two selected
          // positions of such an area only the other one is handled.
          if (funcArea != null && funcArea.GetType() == typeof(SampleArea) && funcArea.Positions.Count == 1 && (funcArea as SampleArea).PositionGroups.Count > 0)
          {
            _appController.ShowWarningMessageDialog(_moduleTexts.GetText("UnableToRemoveArea_ExistingGroups", "UnableToRemoveArea_ExistingGroups"));
            continue;
          }
          else
          {
            //Remove all PositionsGroups, fluid transport are removed as well... (SampleAreas remain)
            //Remove positions
            //Reactions are removed if the have no start position

            FunctionalArea funcAreaRemoved = RemovePositionFromFunctionalAreas(modelBasePosi);
            if (funcAreaRemoved != null)
            {
              // The map records which area each removed item came from, so undo can add the
              // position back to that area.
              _modelBaseToFunctionalAreasMap.Add(modelBasePosi, funcAreaRemoved);
              // The area is removed from the project only if it is still there and now has no
              // positions; the command is executed at once and kept for undo.
              if (_appController.GetCurrentProject().FindFunctionalArea(funcAreaRemoved) != null && funcAreaRemoved.Positions.Count == 0)
              {
                FunctionalAreaRemoveEmptyFromProject cmdToRemove = new FunctionalAreaRemoveEmptyFromProject(_appController, funcAreaRemoved);
                cmdToRemove.ShouldNotify = false;
                cmdToRemove.Execute();
                _removeAreaFromProjectCmdCollection.AddCommand(cmdToRemove);
              }
            }
          }
        }
      }

      List<ModelBase> selItemsBck;
      // With no explicit positions to select, selected contents and tips are swapped for their
      // positions, since the removed content is no longer shown as such.
      if(_positionsToSelectAfterExecution.Count == 0)
      {
        selItemsBck = new List<ModelBase>(_selectedItems);
        
        foreach(ModelBase selItemBck in selItemsBck)
        {
          if(selItemBck is Content)
          {
            _appController.RemoveSelectedItem(selItemBck);
            _appController.AddSelectedItem((selItemBck as Content).Well.Position);
          }
          else if (selItemBck is Tip)
          {
            _appController.RemoveSelectedItem(selItemBck);
            _appController.AddSelectedItem((selItemBck as Tip).Position);
          }
        }
        
      }
      
      if (ShouldNotify)
      {
        _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.Undefined, this);
        _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaRemoved, null, posisToSelectAfterOperation, this);
      }

      // With explicit positions, a content area's position is selected through the content of its
      // well, any other position directly; the selection command is kept so undo can revert it.
      if(_positionsToSelectAfterExecution.Count > 0)
      {
        // Select the position
        List<ModelBase> temp = new List<ModelBase>();
        foreach (Position pos in _positionsToSelectAfterExecution)
        {
          if(pos.FunctionalArea is ContentArea)
            temp.Add((pos.Allocation as Well).Content);
          else
            temp.Add(pos);
        }
        
        _selCmd = new SelectAndDeselectItemCommand(_appController, temp, false, this);
        _selCmd.ShouldNotify = ShouldNotify;
        _selCmd.Execute();
      }
    }

    /// <summary>
    /// Executes for undo.
    /// </summary>
    public override void UndoExecute()
    {
      // Areas removed from the project come back first so the loop below finds them and adds
      // positions into them.
      if (_removeAreaFromProjectCmdCollection.Commands.Count > 0)
      {
        _removeAreaFromProjectCmdCollection.UndoExecute();
      }
      
      List<Position> posiToSelectAfterUndo = new List<Position>();
      
      foreach(KeyValuePair<ModelBase, FunctionalArea> mbBereichMap in _modelBaseToFunctionalAreasMap)
      {
        ModelBase mbToRestore = mbBereichMap.Key;
        FunctionalArea bereichToRestore = mbBereichMap.Value;

        FunctionalArea addedFuncArea;
        // If the area is not in the project it is added back; otherwise the instance the project
        // already holds is used.
        if (_appController.GetCurrentProject().FindFunctionalArea(bereichToRestore) == null)
        {
          _appController.GetCurrentProject().AddFunctionalArea(bereichToRestore);
          addedFuncArea = bereichToRestore;
        }
        else
        {
          addedFuncArea = _appController.GetCurrentProject().FindFunctionalArea(bereichToRestore);
        }

        Position posiToAddBackTo = null;
        // For a content the position is taken from its well; a position that is already in the
        // area is not added twice.
        if (mbToRestore is Content)
        {
          posiToAddBackTo = (mbToRestore as Content).Well.Position;
          if (!addedFuncArea.Positions.Contains(posiToAddBackTo))
            addedFuncArea.AddPosition(posiToAddBackTo);
        }
        else
        {
          posiToAddBackTo = mbToRestore as Position;
          if (!addedFuncArea.Positions.Contains(posiToAddBackTo))
            addedFuncArea.AddPosition(posiToAddBackTo);
        }

        // Restore positiongroups
        if (posiToAddBackTo != null && posiToAddBackTo.Allocation is Well && _positionToContentMap != null && _positionToContentMap.ContainsKey(posiToAddBackTo) && _positionToContentMap[posiToAddBackTo] != null)
        {
          posiToSelectAfterUndo.Add(posiToAddBackTo);
          Content cont = (posiToAddBackTo.Allocation as Well).Content;

          // The content the well holds now is detached from the well and the area, and dropped
          // from a content area's list, before the recorded content is put back.
          cont.FunctionalArea = null;
          cont.Well.Content = null;
          cont.Well = null;

          #region re-add content to content area too!?!
          ContentArea contentArea = addedFuncArea as ContentArea;
          if (contentArea != null && contentArea.ContentList.Contains(cont))
          {
            contentArea.RemoveContent(cont);
          }
          #endregion

          // The recorded content is reattached to the well, given the restored area as its area
          // and added back to a content area's list if it is missing.
          Content cloned = _positionToContentMap[posiToAddBackTo];
          (posiToAddBackTo.Allocation as Well).Content = cloned;
          cloned.Well = posiToAddBackTo.Allocation as Well;
          cloned.FunctionalArea = addedFuncArea;

          #region re-add content to content area too!?!
          if (contentArea != null && !contentArea.ContentList.Contains(cloned))
          {
            contentArea.AddContent(cloned);
          }
          #endregion

          //Notify alternative wells add again...
          List<Well> wellsToIndicate = new List<Well>();
          // Wells listed as alternative wells of the restored content are marked as such again,
          // reversing what RemovePositionFromFunctionalAreas cleared, and the change is announced.
          foreach (Well wellAdd in cloned.AlternativeWells)
          {
            wellAdd.IsAlternativeWell = true;
            wellAdd.AlternativeWellParentContent = cloned;
            
            wellsToIndicate.Add(wellAdd);
          }
          
          if(wellsToIndicate.Count > 0)
          {
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AlternativeWellsAddedToContent, wellsToIndicate, null, this);
          }
        }

        // Each restored area is sorted again after its position came back.
        addedFuncArea.PerformPositionSorting();
      }

      //Reaction undo go here...
      if(_undoableCommandCollection.Commands.Count > 0)
      {
        // Reactions removed because an area became empty are restored after positions and contents
        // exist again.
        _undoableCommandCollection.UndoExecute();
      }

      if (_areaRemoveFromStickyReactionsCmds.Count > 0)
      {
        foreach (FunctionalAreaRemovePositionsFromStickyReactionCommand cmd in _areaRemoveFromStickyReactionsCmds)
          cmd.UndoExecute();
      }

      // Reagent and diluent sources are put back last, the reverse of Execute, where they were
      // removed first.
      if (_removeSourceFromAllReactionsCollection != null && _removeSourceFromAllReactionsCollection.Commands.Count > 0)
      {
        _removeSourceFromAllReactionsCollection.UndoExecute();
      }

      //Finally re-select the previous items
      List<ModelBase> selItemsBck;
      // Selected positions whose well now holds a content are swapped for that content, reversing
      // the swap done in Execute.
      if (_appController.SelectedItems != null)
      {
        selItemsBck = new List<ModelBase>(_appController.SelectedItems);
        foreach (ModelBase selectedItemBck in selItemsBck)
        {
          if(selectedItemBck is Position && (selectedItemBck as Position).Allocation is Well && ((selectedItemBck as Position).Allocation as Well).Content != null)
          {
            _appController.RemoveSelectedItem(selectedItemBck);
            _appController.AddSelectedItem(((selectedItemBck as Position).Allocation as Well).Content);
          }
        }
      }

      if (ShouldNotify)
      {
        _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaAdded, posiToSelectAfterUndo, null, this);
      }

      // Reverts the selection made after execution, if any was made.
      if (_selCmd != null)
      {
        _selCmd.UndoExecute();
      }
    }

    /// <summary>
    /// Removes the position from functional areas.
    /// </summary>
    /// <param name="modelBase">The model base.</param>
    /// <returns>Empty functional areas.</returns>
    public virtual FunctionalArea RemovePositionFromFunctionalAreas(ModelBase modelBase)
    {
      Position positionToRemove;
      // Works on the position itself; a content is resolved through its well.
      if (modelBase is Content)
        positionToRemove = (modelBase as Content).Well.Position;
      else
        positionToRemove = modelBase as Position;

      FunctionalArea area = _appController.GetCurrentProject().FindFunctionalAreaForPosition(positionToRemove);
      // A position in no area yields null, which the caller skips without recording it.
      if (area == null)
        return null;
      ReadOnlyCollection<FluidTransport> curTransports =  _appController.GetCurrentProject().FindFluidTransportsForPosition(positionToRemove, FluidTransportDirection.Both);
      // Removal needs the area's consent and no fluid transport touching the position in either
      // direction; otherwise the else branch below runs.
      if (area.IsRemovePositionPossible(positionToRemove) && curTransports.Count < 1)
      {
        //Backup alternative wells by storing the position in map (via restoration)
        if (positionToRemove.Allocation is Well)
        {
          // The well's content instance is recorded before anything changes, so undo can put it
          // back.
          _positionToContentMap.Add(positionToRemove, (positionToRemove.Allocation as Well).Content);

          // Remove all alternative wells
          Content cont = (positionToRemove.Allocation as Well).Content;
          if (cont != null && cont.AlternativeWells.Count > 0)
          {
            List<Well> wellsToIndicate = new List<Well>();
            // The content's alternative wells lose their marking and parent link, and all of them
            // are announced in one notification.
            foreach (Well wAlternativeWell in cont.AlternativeWells)
            {
              wAlternativeWell.IsAlternativeWell = false;
              wAlternativeWell.AlternativeWellParentContent = null;
              
              wellsToIndicate.Add(wAlternativeWell);
            }

            if(wellsToIndicate.Count > 0)
            {
              _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AlternativeWellsRemovedFromContent, null, wellsToIndicate, this);
            }
          }
        }
        
        // A position that still belongs to position groups is not removed; when messages are
        // suppressed no exception is thrown and the method goes on with the position still in the
        // area.
        if (positionToRemove.PositionGroups.Count < 1)
        {
          area.RemovePosition(positionToRemove);
        }
        else
        {
          if (!SuppressMessages) throw new RemoveFunctionalAreaException("removeNotPossible");
        }

        //Remove reactionDefinitions?
        if (area.Positions.Count < 1)
        {
          // An emptied area is removed from the project when it is not a content area, or when it
          // is a content area without position groups; it is also taken out of the selection.
          ContentArea cArea = area as ContentArea;
          if (cArea != null && cArea.PositionGroups.Count < 1 || !(area is ContentArea))
          {
            
            _appController.GetCurrentProject().RemoveFunctionalArea(area);
            if (_appController.SelectedItems.Contains(area))
              _appController.RemoveSelectedItem(area);
          }
          else if (cArea.PositionGroups.Count > 0)
          {
            // A content area that emptied but still has position groups stays; only in a reaction
            // area are those groups reactions, which are removed by a silent command kept for
            // undo.
            ReadOnlyCollection<PositionGroup> posiGroups = cArea.PositionGroups;
            // sample and diluent areas are content areas, but position groups are dilution definitions and they store no reactions.
            if (cArea is ReactionArea)
            {
              List<ReactionDefinition> reactions = ListHelper.GetList<ReactionDefinition>(posiGroups);

              ReactionsRemoveCommand cmd = new ReactionsRemoveCommand(reactions, _appController);
              cmd.ShouldNotify = false;
              cmd.Execute();
              _undoableCommandCollection.AddCommand(cmd);
            }
          }
        }
      }
      else
      {
        // The position cannot be removed: listeners are notified, the area is sorted, and an
        // exception is raised unless messages are suppressed.
        if (ShouldNotify)
        {
          _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
        }
        area.PerformPositionSorting();
        if (!SuppressMessages) throw new RemoveFunctionalAreaException("removeNotPossible");
      }

      // The area is returned even when the position stayed in it; the caller records it and checks
      // itself whether it is empty.
      area.PerformPositionSorting();
      return area;
    }

    /// <summary>
    /// Gets/Sets whether messages should be suppressed (for automated commands).
    /// </summary>
    public bool SuppressMessages
    {
      // When set, the RemoveFunctionalAreaException from RemovePositionFromFunctionalAreas is not
      // thrown, so the command keeps going past positions it cannot remove.
      get { return _suppressMessages; }
      set
      {
        _suppressMessages = value;
      }
    }
  }
}
