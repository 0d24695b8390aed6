/*
 * Removes the functional-area assignment from a mixed selection of positions, contents and
 * functional areas, keeping whatever part succeeds. The constructor reduces the selection to a
 * duplicate-free list of positions. For well positions it also records the content that should
 * replace each position in the selection. Execute sorts each position by its area type and runs
 * one child remove command per removable position, plus a second one when that leaves the area
 * empty; the rest are collected as invalid. Undo and Redo replay only the recorded child commands,
 * so Execute must run first.
 */
#region

using System;
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;

#endregion

namespace Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas
{
    /// <summary>
    /// Pairs a queued position's well content (or tip) with the functional area the position had
    /// when it was queued; the command reads Content to swap the position for its content in the
    /// selection.
    /// </summary>
    class PositionInfo
    {
        public Content Content { get;set;}
        public Tip Tip { get; set; }

        public FunctionalArea FunctionalArea { get; set; }

        public PositionInfo(Content content, FunctionalArea functionalArea)
        {
            Content = content;
            FunctionalArea = functionalArea;
        }

        public PositionInfo(Tip tip, FunctionalArea functionalArea)
        {
            Tip = tip;
            FunctionalArea = functionalArea;
        }
    }
    
    /// <summary>
    /// Removes a functional area from several layout items (positions, contents and functional areas)
    /// This is a non-atomic command as we can't guarantee that all positions are removable
    /// </summary>
    public class FunctionalAreaRemoveFromItems : CUndoableCommand
    {
        private IApplicationController _applicationController;

        /// <summary>
        /// Duplicate-free work list in selection order; it is also the payload of every change
        /// notification, including positions that end up invalid.
        /// </summary>
        private List<Position> _positionsToRemoveFromFunctionalArea = new List<Position>();
        /// <summary>
        /// Set once any child removal succeeds; when some positions are invalid, it decides between
        /// a warning and an exception.
        /// </summary>
        private bool _atLeastOnePositionRemoved;
        /// <summary>
        /// Child commands in the order they ran; Undo and Redo walk this list, so it holds only
        /// commands whose Execute returned.
        /// </summary>
        private List<CUndoableCommand> _undoableCommands = new List<CUndoableCommand>();
        /// <summary>
        /// Positions left in their area: tip or waste areas, group or transport conflicts, or a
        /// child command that threw RemoveFunctionalAreaException.
        /// </summary>
        private List<Position> _invalidPositions = new List<Position>();
        
        // positions or their contnet
        private Dictionary<Position, PositionInfo> _positionInformations = new Dictionary<Position, PositionInfo>();
        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "FunctionalAreaRemoveFromItems");

        /// <summary>
        /// Removes a functional area from positions (or positions of found contents and functional areas)
        /// </summary>
        /// <param name="applicationController"></param>
        /// <param name="removeFrom"></param>
        public FunctionalAreaRemoveFromItems(IApplicationController applicationController, List<ModelBase> removeFrom)
        {
            _applicationController = applicationController;

            foreach (ModelBase f in removeFrom)
            {
                if (f is Position)
                {
                    // Positions without an area are skipped, so passing one is not an error.
                    if ((f as Position).FunctionalArea != null && !_positionsToRemoveFromFunctionalArea.Contains(f as Position))
                    {
                        _positionsToRemoveFromFunctionalArea.Add(f as Position);
                        var c = f as Position;
                        // Only well positions get an entry; a non-well position with a removable
                        // area is not swapped for a content in the selection.
                        if (c.Allocation is Well)
                        {
                            _positionInformations.Add(c, new PositionInfo((c.Allocation as Well).Content,c.FunctionalArea));
                        }
                    }
                }
                else if (f is Content)
                {
                    // A content is mapped to its well's position; the content itself is what the
                    // selection gets back later.
                    var pos = (f as Content).Well.Position;
                    if (pos.FunctionalArea != null && !_positionsToRemoveFromFunctionalArea.Contains(pos))
                    {
                        _positionsToRemoveFromFunctionalArea.Add(pos);
                        _positionInformations.Add(pos, new PositionInfo(f as Content, pos.FunctionalArea));
                    }
                }
                else if (f is FunctionalArea)
                {
                    // Every position of the area is queued, with no check of its own
                    // FunctionalArea.
                    foreach (var p in (f as FunctionalArea).Positions)
                    {
                        if (_positionsToRemoveFromFunctionalArea.Contains(p))
                        {
                            continue;
                        }
                        _positionsToRemoveFromFunctionalArea.Add(p);
                        if (p.Allocation is Well)
                        {
                            // A position that arrives twice, for example when it is selected
                            // both directly and through its area, is queued only once above.
                            _positionInformations.Add(p, new PositionInfo((p.Allocation as Well).Content, p.FunctionalArea));
                        }
                    }
                }
                else
                {
                    // Any other model type aborts construction, so no command exists for an
                    // unsupported selection.
                    throw new RemoveFunctionalAreaException("Invalid object handed over! Object: " + f.GetType());
                }
            }
        }

        public override void Execute()
        {
            // Example: take three queued positions, one in a sample area with a position group and
            // two in a content area without transports; they give two child removals and one
            // invalid position.
            foreach (var position in _positionsToRemoveFromFunctionalArea)
            {
                if (position.FunctionalArea is SampleArea || position.FunctionalArea is StandardArea || position.FunctionalArea is ReactionArea)
                {
                    HandlePositionGroupArea(position);
                }
                else if (position.FunctionalArea is TipArea || position.FunctionalArea is WasteArea)
                {
                    _invalidPositions.Add(position);
                }
                else
                {
                    HandleContentArea(position);
                }
            }

            // Continuing the example, one invalid position with at least one removed leads here:
            // the removals stand and a warning is shown.
            if (_invalidPositions.Count > 0 && _atLeastOnePositionRemoved)
            {
                string msg = _moduleTexts.GetText("ErrMsgUnableToRemoveFunctionalAreaFromPosition",
                    "Unable to remove function from some of the selected positions because the positions are part of transports or there are groups defined. Please remove the transports first to be able to remove the function.");
                _applicationController.ShowWarningMessageDialog(msg, false);
            }
            else if (_invalidPositions.Count > 0 && !_atLeastOnePositionRemoved)
            {
                // Reached only when nothing was removed, so no child command has been recorded
                // when this throws.
                throw new RemoveFunctionalAreaException("removeNotPossible");
            }

            foreach (var position in _positionsToRemoveFromFunctionalArea)
            {
                // Invalid positions keep their place in the selection; positions without a
                // recorded entry, such as non-well positions, are left as they are.
                if(!_invalidPositions.Contains(position) && _positionInformations.ContainsKey(position))
                {
                    _applicationController.ReplaceSelectedItem(_positionInformations[position].Content, position);
                }
            }

            if (ShouldNotify)
            {
                // One notification covers all child commands, which run with ShouldNotify off.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                         DataChangedHint.FunctionalAreaRemoved,
                                                         null, _positionsToRemoveFromFunctionalArea, 
                                                         this, false);
            }
        }

        /// <summary>
        /// Handles positions in areas other than sample, standard, reaction, tip or waste; these
        /// are blocked only by a fluid transport in either direction.
        /// </summary>
        void HandleContentArea(Position position)
        {
            // Position may not be part of a transport.
            if (_applicationController.GetCurrentProject().FindFluidTransportsForPosition(position, FluidTransportDirection.Both).Count > 0)
            {
                _invalidPositions.Add(position);
                return;
            }

            RemovePositionFromFunctionalAreaUsingUCmd(position);
        }

        /// <summary>
        /// Sample, standard and reaction areas are blocked by membership in any position group
        /// instead of by transports.
        /// </summary>
        void HandlePositionGroupArea(Position position)
        {
            // Position may not be part of a position group.
            if (position.PositionGroups.Count < 1)
            {
                RemovePositionFromFunctionalAreaUsingUCmd(position);
            }
            else
            {
                _invalidPositions.Add(position);
            }
        }

        /// <summary>
        /// Runs the single-position remove command without its own notification, records it and
        /// sets the success flag only after it returns. If the area is then empty and still in the
        /// project, a second command removes the area itself and is recorded after the first.
        /// </summary>
        void RemovePositionFromFunctionalAreaUsingUCmd(Position position)
        {
            var removeCmd = new FunctionalAreaRemovePositionsCommand(new List<ModelBase>() { position }.AsReadOnly(), _applicationController);
            removeCmd.ShouldNotify = false;
            try
            {
                // remember FA
                var fa = position.FunctionalArea;
                // The area is read before this call so that the emptiness check below refers to
                // the area the position was in.
                removeCmd.Execute();
                _undoableCommands.Add(removeCmd);

                _atLeastOnePositionRemoved = true;
                // remove FA if empty now! That is not included in removepositions above
                if (fa.Positions.Count < 1 && _applicationController.GetCurrentProject().FindFunctionalArea(fa) != null)
                {
                    // An empty area that the project no longer holds gets no second command.
                    var removeEmptyCmd = new FunctionalAreaRemoveEmptyFromProject(_applicationController, fa);
                    removeEmptyCmd.ShouldNotify = false;
                    removeEmptyCmd.Execute();
                    _undoableCommands.Add(removeEmptyCmd);

                }
            }
            catch (RemoveFunctionalAreaException)
            {
                // A failing child is not recorded, so Undo never replays it; the position counts
                // as invalid, like a blocked one.
                _invalidPositions.Add(position);
            }
        }

        public override void UndoExecute()
        {
            foreach (var cmd in _undoableCommands)
            {
                cmd.UndoExecute();
            }
            
            if (ShouldNotify)
            {
                // Reports the same positions as added to an area, mirroring the removal
                // notification sent by Execute.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.FunctionalAreaAdded, _positionsToRemoveFromFunctionalArea, null, this, false);
            }
        }

        public override void RedoExecute()
        {
            foreach (var cmd in _undoableCommands)
            {
                cmd.RedoExecute();
            }
            // The selection swap is not part of any child command, so Redo repeats it from the
            // recorded position information.
            foreach (var position in _positionsToRemoveFromFunctionalArea)
            {
                if (!_invalidPositions.Contains(position) && _positionInformations.ContainsKey(position))
                {
                    _applicationController.ReplaceSelectedItem(_positionInformations[position].Content, position);
                }
            }
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                         DataChangedHint.FunctionalAreaRemoved,
                                                         null, _positionsToRemoveFromFunctionalArea, 
                                                         this, false);
            }
        }
    }
}
