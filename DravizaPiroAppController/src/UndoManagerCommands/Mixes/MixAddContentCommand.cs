/*
 * Turns a target well into a mix fed by a set of source positions, as one undoable step. Execute
 * first selects the target's content. It then assigns the target to a new functional area, whose
 * type the transport validation service derives from the sources. Next it creates one mix
 * component per valid source position and reselects the target. Undo removes those components and
 * undoes the area and selection commands; Redo replays them in the opposite order.
 */
#region

using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;
using System;
using System.Collections.Generic;
using Draviza.Piro.Domain.Services;
using System.Linq;

#endregion

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixAddContentCommand : CUndoableCommand
    {
        private IApplicationController _appController;
        private List<Position> _sourcePositions = new List<Position>();
        private Position _targetPosition;
        private List<MixComponent> _addedComponentsList = new List<MixComponent>();
        private ITransportValidationService _validationService;
        private FunctionalAreaAddPositionsCommand _faCmd;
        private SelectAndDeselectItemCommand _selCmd;

        public MixAddContentCommand(IEnumerable<Position> sourcePositions, Position targetPosition)
        {
            // Both services come from the application's composition container, so callers build
            // the command from positions alone.
            var ctx = ApplicationContext.Context();
            var cc = ctx.CompositionContainer;
            _appController = cc.GetExportedValue<IApplicationController>();
            _validationService = cc.GetExportedValue<ITransportValidationService>();

            // The sources are copied into a private list, so later changes to the caller's
            // sequence do not affect the command.
            foreach(var p in sourcePositions)
            {
                _sourcePositions.Add(p);
            }
            _targetPosition = targetPosition;
        }

        public override void Execute()
        {
            // select target position in layout
            _selCmd = new SelectAndDeselectItemCommand(_appController, ((Well)_targetPosition.Allocation).Content, false, this);
            _selCmd.ShouldNotify = ShouldNotify;
            _selCmd.Execute();

            var selectedFAType = _validationService.GetValidFunctionalAreaTypeForSources(_sourcePositions, _targetPosition);

            // add position to functional area
            var fa = Activator.CreateInstance(selectedFAType) as FunctionalArea;

            var posList = new List<ModelBase>();
            posList.Add(_targetPosition);
            // The area type is created by reflection, so it needs a public parameterless
            // constructor; the child's notification is off because this command notifies once.
            _faCmd = new FunctionalAreaAddPositionsCommand(fa, posList.AsReadOnly(), _appController, true, true);
            _faCmd.ShouldNotify = false;
            _faCmd.Execute();

            // add mixcomponents to the target. 

            // find source contents
            var sources = _validationService.GetValidSourcesForTarget(_targetPosition, _sourcePositions);

            // With no valid sources the method stops here: the area assignment and first selection
            // stay, but no notification or second selection follows.
            if (sources.Count < 1) return;

            var contentList = new List<Content>();
            foreach (var item in sources)
            {
                // Sources that are not positions are skipped, so they add no component.
                if (item is Position)
                {
                    var p = item as Position;
                    contentList.Add(((Well)p.Allocation).Content);
                }
            }



            foreach (var c in contentList)
            {
                // The target well's content must be a Mix, otherwise this cast throws; each
                // component's source is the source well's content.
                var component = ((Mix)((Well)_targetPosition.Allocation).Content).CreateComponent();
                component.Source = (ITransportSource)c;
                _addedComponentsList.Add(component);
            }

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, this, false);
            }

            // select target in layout
            var subSelCmd = new SelectAndDeselectItemCommand(_appController, ((Well)_targetPosition.Allocation).Content, false, this);
            subSelCmd.ShouldNotify = ShouldNotify;
            subSelCmd.Execute();

        }

        public override void UndoExecute()
        {
            // Components are removed before the area and selection are undone, the reverse of the
            // Execute order.
            foreach (var c in _addedComponentsList)
            {
                ((Mix)((Well)_targetPosition.Allocation).Content).RemoveComponent(c);
            }
            _faCmd.UndoExecute();
            _selCmd.UndoExecute();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, this, false);
            }
        }

        public override void RedoExecute()
        {
            _selCmd.RedoExecute();
            _faCmd.RedoExecute();
            // Components are re-added to the same mix content that Undo took them from.
            foreach (var c in _addedComponentsList)
            {
                ((Mix)((Well)_targetPosition.Allocation).Content).AddComponent(c, -1);
            }
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, this, false);
            }

            // select target in layout
            var subSelCmd = new SelectAndDeselectItemCommand(_appController, ((Well)_targetPosition.Allocation).Content, false, this);
            subSelCmd.ShouldNotify = ShouldNotify;
            subSelCmd.Execute();
        }
    }
}
