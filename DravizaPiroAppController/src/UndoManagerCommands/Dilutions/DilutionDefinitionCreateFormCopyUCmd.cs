/*
 * Creates a dilution definition on a target plate by copying either a sample group's layout or a
 * selection of samples and positions, as one composite undoable command. DoExecute saves the
 * current selection, then works out the target positions from the source shape anchored at the
 * target position. If that shape gives no positions, it takes the next free positions instead and
 * warns when they fall short. Each sub-command (sample area, content area, definition creation,
 * position add) runs silently and is stored in _commandCollection. Undo and redo replay that
 * collection. Virtual hooks let a subclass change the area, definition type and warning text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    public class DilutionDefinitionCreateFormCopyUCmd : CUndoableCommand
    {
        protected IApplicationController _applicationController;

        /// <summary>
        /// Filled only by the first constructor; _sampleGroup is filled only by the second, and
        /// DoExecute picks its path by whether _sampleGroup is null.
        /// </summary>
        private List<ModelBase> _sourceSamplesAndPositions;
        protected SampleGroup _sampleGroup;

        private Position _targetPosition;

        /// <summary>
        /// Receives every sub-command DoExecute has run, so a failure, an undo or a redo acts on
        /// all of them together.
        /// </summary>
        protected CUndoableCommandCollection _commandCollection = new CUndoableCommandCollection();

        private SelectedElementsHelper _selectedElementsHelper;

        /// <summary>
        /// Set by the CreateDefinitionFrom… hooks; AddPositionsToDefinition, the notifications and
        /// selection all read it afterwards.
        /// </summary>
        protected DilutionBase _createdDefinition;

        protected ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "DilutionDefinitionCreateFormCopyUCmd");

        public DilutionDefinitionCreateFormCopyUCmd(IApplicationController appCtrl, IEnumerable<ModelBase> sourceSamples, Position targetPosition)
        {
            _applicationController = appCtrl;
            _sourceSamplesAndPositions = sourceSamples.ToList();
            _targetPosition = targetPosition;
        }

        public DilutionDefinitionCreateFormCopyUCmd(IApplicationController appCtrl, SampleGroup sampleGroup, Position targetPosition)
        {
            _applicationController = appCtrl;
            _sampleGroup = sampleGroup;
            _targetPosition = targetPosition;
        }

        public override void Execute()
        {
            DoExecute();
        }

        public virtual void DoExecute()
        {
            try
            {
                // The helper is created here, so UndoExecute and RedoExecute can run only after
                // Execute has run.
                _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
                _selectedElementsHelper.StoreSelectedElements();

                Plate targetPlate = _targetPosition.Plate;
                ReadOnlyCollection<Position> dilutionPositions;
                int positionCount = 0;
                if (_sampleGroup != null)
                {
                    dilutionPositions = targetPlate.GetPositionsOnPlateForSourcePositionShape(_sampleGroup.Positions, _targetPosition);
                    positionCount = _sampleGroup.Positions.Count;
                }
                else
                {
                    // Only items that are Positions get a SampleArea. That sub-command is recorded
                    // so undo removes the area again.
                    var posListSelected = _sourceSamplesAndPositions.Where(
                            s => s is Position).Select(s => s as Position).
                            ToList();

                    var sourcePositionList = new List<Position>();

                    FunctionalAreaAddPositionsCommand tempAreaCmd = new FunctionalAreaAddPositionsCommand(new SampleArea(), posListSelected.AsReadOnly(), _applicationController);
                    tempAreaCmd.ShouldNotify = false;
                    tempAreaCmd.Execute();
                    _commandCollection.AddCommand(tempAreaCmd);

                    // Samples contribute the position of their well, so the source list keeps the
                    // original item order with both kinds of item mapped to positions.
                    foreach (var item in _sourceSamplesAndPositions)
                    {
                        if (item is Position)
                        {
                            sourcePositionList.Add(item as Position);
                        }
                        else if (item is Sample)
                        {
                            sourcePositionList.Add((item as Sample).Well.Position);
                        }
                    }

                    dilutionPositions = targetPlate.GetPositionsOnPlateForSourcePositionShape(sourcePositionList, _targetPosition);
                    positionCount = sourcePositionList.Count;
                }

                // Example: with 8 source positions and no fitting shape, up to 8 free positions
                // starting at the target are requested. If only 5 come back, the warning is shown
                // but the definition is still created with those 5.
                if (dilutionPositions.Count < 1)
                {
                    dilutionPositions = targetPlate.GetNextFreePositionsIncludingStartPosition(_targetPosition, positionCount);

                    if ((_sampleGroup == null && dilutionPositions.Count < _sourceSamplesAndPositions.Count) || (_sampleGroup != null && dilutionPositions.Count < _sampleGroup.Positions.Count))
                    {
                        // The text is looked up under the name of the virtual notification, with
                        // the English text as fallback.
                        _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText(GetNotEnoughPositionsFreeNotification.ToString(), "There are not enough free positions on the plate to completely create the definition. Please manually add positions to the definition to solve the problem. You cannot run this project without fixing this issue."), false);
                    }
                }

                // Inhaltsbereich hinzufügen
                FunctionalAreaAddPositionsCommand addContentAreaCmd = AddContentAreaCmd(dilutionPositions);
                // Sub-commands run with ShouldNotify off so that the only notification comes from
                // the end of DoExecute.
                addContentAreaCmd.ShouldNotify = false;
                addContentAreaCmd.Execute();
                _commandCollection.AddCommand(addContentAreaCmd);

                CUndoableCommand createDefinitionCmd;
                if (_sampleGroup != null)
                {
                    createDefinitionCmd = CreateDefinitionFromSampleGroup();
                }
                else
                {
                    var selectedSampleList = new List<Sample>();
                    foreach (var item in _sourceSamplesAndPositions)
                    {
                        if (item is Position)
                        {
                            // A Position contributes the Sample held as content of the Well
                            // allocated to it.
                            selectedSampleList.Add((((item as Position).Allocation as Well).Content as Sample));
                        }
                        else if (item is Sample)
                        {
                            selectedSampleList.Add(item as Sample);
                        }
                    }

                    createDefinitionCmd = CreateDefinitionFromSamples(selectedSampleList);
                }
                _commandCollection.AddCommand(createDefinitionCmd);

                // Rearranging positions and registering fluid transports are called directly on
                // the definition. They are not recorded in _commandCollection, so RedoExecute does
                // not repeat them.
                AddPositionsToDefinition(dilutionPositions);
                _createdDefinition.RearrangePositions();
                _createdDefinition.RegisterFluidTransports();

                if (ShouldNotify)
                    _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.NormalizationAdded, new List<object>() { _createdDefinition }, null, this);

                // Selection passes on this command's ShouldNotify, so a silent execution also
                // selects silently.
                SelectDefinition(_createdDefinition);
            }
            catch (Exception)
            {
                // Undoes every sub-command run before the failure and restores the saved
                // selection, then rethrows so the caller still sees the error.
                _commandCollection.UndoExecute();
                _selectedElementsHelper.RestoreSelectedElements();
                throw;
            }
        }

        protected virtual void AddPositionsToDefinition(ReadOnlyCollection<Position> dilutionPositions)
        {
            var addPositionCmd = new DilutionDefinitionAddPositionUCmd(_applicationController, _createdDefinition, dilutionPositions);
            addPositionCmd.ShouldNotify = false;
            addPositionCmd.ShouldSelectDefinition = false;
            addPositionCmd.Execute();

            _commandCollection.AddCommand(addPositionCmd);
        }

        /// <summary>
        /// An override must set _createdDefinition before returning, because the steps after it in
        /// DoExecute use it.
        /// </summary>
        protected virtual CUndoableCommand CreateDefinitionFromSamples(List<Sample> sampleList)
        {
            var createDefinitionFromSamplesCmd = new DilutionDefinitionCreateFromSamplesUCmd(_applicationController, sampleList);
            createDefinitionFromSamplesCmd.ShouldNotify = false;
            createDefinitionFromSamplesCmd.Execute();
            _createdDefinition = (createDefinitionFromSamplesCmd as DilutionDefinitionCreateFromSamplesUCmd).CreatedDefinition;

            return createDefinitionFromSamplesCmd;
        }

        protected virtual CUndoableCommand CreateDefinitionFromSampleGroup()
        {
            var createDefinitionFromSamplesCmd = new DilutionDefinitionCreateFromSampleGroupUCmd(_applicationController, _sampleGroup);
            createDefinitionFromSamplesCmd.ShouldNotify = false;
            createDefinitionFromSamplesCmd.Execute();
            _createdDefinition = (createDefinitionFromSamplesCmd as DilutionDefinitionCreateFromSampleGroupUCmd).CreatedDefinition;

            return createDefinitionFromSamplesCmd;
        }

        protected virtual FunctionalAreaAddPositionsCommand AddContentAreaCmd(ReadOnlyCollection<Position> dilutionPositions)
        {
            return new FunctionalAreaAddPositionsCommand(new DilutionArea(), dilutionPositions, _applicationController, true);
        }

        protected virtual void SelectDefinition(DilutionBase definition)
        {
            var _selectDeSelectItemCommand = new SelectAndDeselectItemCommand(_applicationController, definition, false, this) { ShouldNotify = ShouldNotify };
            _selectDeSelectItemCommand.Execute();
        }

        /// <summary>
        /// Key for the warning text shown when too few free positions are found; the normalization
        /// subclass overrides it.
        /// </summary>
        protected virtual Notification GetNotEnoughPositionsFreeNotification
        {
            get { return Notification.DilutionDefinitionNotEnoughPositionsFree; }
        }

        /// <summary>
        /// Undoes all recorded sub-commands and restores the selection saved in DoExecute, then
        /// reports the definition as deleted.
        /// </summary>
        public override void UndoExecute()
        {
            _commandCollection.UndoExecute();
            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.DilutionDefinitionDeleted, null,
                    new List<object>() { _createdDefinition }, this);
        }

        /// <summary>
        /// Saves the selection again before replaying, so a later undo restores the selection as it
        /// was at redo time.
        /// </summary>
        public override void RedoExecute()
        {
            _selectedElementsHelper.StoreSelectedElements();

            _commandCollection.RedoExecute();

            SelectAndDeselectItemCommand selectDeSelectItemCommand = new SelectAndDeselectItemCommand(_applicationController, _createdDefinition, false, this);
            selectDeSelectItemCommand.ShouldNotify = false;
            selectDeSelectItemCommand.Execute();

            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.NormalizationAdded, new List<object>() { _createdDefinition }, null, this);

            SelectDefinition(_createdDefinition);
        }
    }
}
