/*
 * Creates a dilution definition from source samples or from a sample group and places it on given
 * target positions, as one undoable command. Execute stores the current selection, wraps loose
 * source positions in a new SampleArea, and adds the targets to a new content area. It then builds
 * the definition, adds the positions to it and finalizes its layout, recording each sub-command in
 * a command collection. Undo and redo replay that collection and restore or reapply the selection.
 * Virtual hooks let subclasses change the area type, the creation commands and the warning text
 * while this order stays fixed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;
using Draviza.Common.Texts;


namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    public class DilutionDefinitionCreateOnPositionsUCmd : CUndoableCommand
    {
        #region PROTECTED FIELDS

        /// <summary>
        /// Only one of _sourceSamples and _sourceSampleGroup is set, depending on the constructor;
        /// Execute branches on whether the group is null.
        /// </summary>
        protected List<ModelBase> _sourceSamples;
        protected SampleGroup _sourceSampleGroup;
        protected List<Position> _targetPositions;
        protected IApplicationController _applicationController;
        /// <summary>
        /// Set by the creation hook; every later step in Execute dereferences it.
        /// </summary>
        protected DilutionBase _createdDefinition;
        protected SelectedElementsHelper _selectedElementsHelper;
        /// <summary>
        /// Holds each sub-command run by Execute, in order, so UndoExecute and RedoExecute can
        /// treat them as one step.
        /// </summary>
        protected CUndoableCommandCollection _commandCollection;
        protected AreaOrientation _areaOrientation;

        protected ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "DilutionDefinitionCreateOnPositionsUCmd");

        #endregion 


        #region CONSTRUCTORS
        
        public DilutionDefinitionCreateOnPositionsUCmd(IApplicationController appCtrl, 
                                                       IEnumerable<ModelBase> sourceSamples,
                                                       IEnumerable<Position> targetPositions,
                                                       AreaOrientation areaOrientation)
        {
            _applicationController = appCtrl;
            _sourceSamples = sourceSamples.ToList();
            _targetPositions = targetPositions.ToList();
            _areaOrientation = areaOrientation;
            _commandCollection = new CUndoableCommandCollection();
        }

        public DilutionDefinitionCreateOnPositionsUCmd(IApplicationController appCtrl,
                                                       SampleGroup sampleGroup,
                                                       IEnumerable<Position> targetPositions,
                                                       AreaOrientation areaOrientation)
        {
            _applicationController = appCtrl;
            _sourceSampleGroup = sampleGroup;
            _targetPositions = targetPositions.ToList();
            _areaOrientation = areaOrientation;
            _commandCollection = new CUndoableCommandCollection();
        }

        #endregion


        #region EXECUTION METHODS

        #region Execution

        public override void Execute()
        {
            _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
            // Taken before any change so both undo and the failure path below can put the
            // selection back.
            _selectedElementsHelper.StoreSelectedElements();

            ReadOnlyCollection<Position> adaptedTargetPositions;
            // Without a group, source entries that are positions are first wrapped in a new sample
            // area, without notification and recorded for undo. Sample entries need no area.
            if (_sourceSampleGroup == null)
            {
                //list of all source sample positions
                List<Position> sourceSamplePosistions = _sourceSamples.Where(s => s is Position).Select(s => s as Position).ToList();

                // Create needed content area and all needed positions
                FunctionalAreaAddPositionsCommand addContentArea = new FunctionalAreaAddPositionsCommand(new SampleArea(), sourceSamplePosistions.AsReadOnly(), _applicationController, false, false);
                addContentArea.ShouldNotify = false;
                addContentArea.Execute();
                _commandCollection.AddCommand(addContentArea);

                adaptedTargetPositions = _targetPositions.AsReadOnly();
            }
            else
            {
                adaptedTargetPositions = _targetPositions.AsReadOnly();
            }

            // Too few targets only warns; the definition is still created on the positions
            // available, so it can end up incomplete.
            if ((_sourceSampleGroup == null && adaptedTargetPositions.Count < _sourceSamples.Count) || (_sourceSampleGroup != null && adaptedTargetPositions.Count < _sourceSampleGroup.Positions.Count))
            {
                this._applicationController.ShowWarningMessageDialog(
                    _moduleTexts.GetText(
                        GetNotEnoughPositionsFreeNotification.ToString(),
                        "There are not enough free positions on the plate to completely create the definition. Please manually add positions to the definition to solve the problem. You cannot run this project without fixing this issue."),
                    false);
            }

            // Targets go into the area from the AddContentAreaCmd hook, a DilutionArea by default.
            FunctionalAreaAddPositionsCommand addContentAreaCmd = AddContentAreaCmd(adaptedTargetPositions);
            addContentAreaCmd.ShouldNotify = false;
            addContentAreaCmd.Execute();
            _commandCollection.AddCommand(addContentAreaCmd);

            CUndoableCommand createDefCmd;
            if (_sourceSampleGroup != null)
            {
                createDefCmd = CreateDefinitionFromSampleGroup();
            }
            else
            {
                List<Sample> sampleList = new List<Sample>();
                // A Position contributes its well's content cast to Sample, which is null for
                // other content types. Entries that are neither Position nor Sample are skipped.
                foreach (ModelBase sample in _sourceSamples)
                {
                    if (sample is Position)
                    {
                        sampleList.Add((((sample as Position).Allocation as Well).Content as Sample));
                    }
                    else if (sample is Sample)
                    {
                        sampleList.Add(sample as Sample);
                    }
                }
                // If building from samples fails, the area commands already run are undone and the
                // selection is restored before rethrowing. The sample-group path has no such
                // handling.
                try
                {
                    createDefCmd = CreateDefinitionFromSamples(sampleList);
                }
                catch (System.Exception)
                {
                    _commandCollection.UndoExecute();
                    _selectedElementsHelper.RestoreSelectedElements();
                    throw;
                }
            }
            _commandCollection.AddCommand(createDefCmd);

            // Relies on _createdDefinition having been set by the creation hook just above.
            AddPositionsToDefinition(adaptedTargetPositions);

            // Orientation is set before the sorting, rearranging and fluid-transport steps run.
            _createdDefinition.Orientation = _areaOrientation;

            _createdDefinition.PerformPositionSorting();
            _createdDefinition.RearrangePositions();
            _createdDefinition.RegisterFluidTransports();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.NormalizationAdded,
                    new List<object>() {_createdDefinition}, null, this);
            }
            SelectDefinition(_createdDefinition);
        }

        #endregion

        #region Hooks
        
        /// <summary>
        /// Subclasses return their own notification; its name is the text key for the warning.
        /// </summary>
        protected virtual Notification GetNotEnoughPositionsFreeNotification
        {
            get { return Notification.NotEnoughPositionsFree; }
        }

        /// <summary>
        /// Runs without notifying or selecting, since Execute does both once at the end; the
        /// command is recorded for undo.
        /// </summary>
        protected virtual void AddPositionsToDefinition(ReadOnlyCollection<Position> dilutionPositions)
        {
            DilutionDefinitionAddPositionUCmd cmd = new DilutionDefinitionAddPositionUCmd(_applicationController, _createdDefinition, dilutionPositions);
            cmd.ShouldNotify = false;
            cmd.ShouldSelectDefinition = false;
            cmd.Execute();
            _commandCollection.AddCommand(cmd);
        }

        /// <summary>
        /// Overrides of both creation hooks must set _createdDefinition and return the executed
        /// command so Execute can record it.
        /// </summary>
        protected virtual CUndoableCommand CreateDefinitionFromSamples(List<Sample> sampleList)
        {
            CUndoableCommand cmd = new DilutionDefinitionCreateFromSamplesUCmd(_applicationController, sampleList);
            cmd.ShouldNotify = false;
            cmd.Execute();
            _createdDefinition = (cmd as DilutionDefinitionCreateFromSamplesUCmd).CreatedDefinition;
            return cmd;
        }
        
        protected virtual CUndoableCommand CreateDefinitionFromSampleGroup()
        {
            CUndoableCommand cmd = new DilutionDefinitionCreateFromSampleGroupUCmd(_applicationController, _sourceSampleGroup);
            cmd.ShouldNotify = false;
            cmd.Execute();
            _createdDefinition = (cmd as DilutionDefinitionCreateFromSampleGroupUCmd).CreatedDefinition;
            return cmd;
        }

        /// <summary>
        /// Passes true as the first flag, unlike the sample area created in Execute.
        /// </summary>
        protected virtual FunctionalAreaAddPositionsCommand AddContentAreaCmd(ReadOnlyCollection<Position> dilutionPositions)
        {
            return new FunctionalAreaAddPositionsCommand(new DilutionArea(), dilutionPositions, _applicationController, true, false);
        }
        
        /// <summary>
        /// Whether the selection change notifies follows this command's ShouldNotify.
        /// </summary>
        protected virtual void SelectDefinition(DilutionBase definition)
        {
            new SelectAndDeselectItemCommand(this._applicationController, definition, false, this) { ShouldNotify = this.ShouldNotify }.Execute();
        }

        #endregion

        /// <summary>
        /// Undoes all recorded sub-commands, including the definition creation, then restores the
        /// selection stored by Execute or RedoExecute.
        /// </summary>
        public override void UndoExecute()
        {
            _commandCollection.UndoExecute();

            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.NormalizationTypeRemoved, null, new List<object>() { _createdDefinition }, this);
            }
        }


        /// <summary>
        /// Stores the selection again so a later undo returns to the state from just before this
        /// redo.
        /// </summary>
        public override void RedoExecute()
        {
            _selectedElementsHelper.StoreSelectedElements();

            _commandCollection.RedoExecute();

            // Selects quietly first; SelectDefinition below selects again after the data-changed
            // notice, notifying per ShouldNotify.
            new SelectAndDeselectItemCommand(this._applicationController, _createdDefinition, false, this) { ShouldNotify = false }.Execute();

            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.NormalizationAdded,
                    new List<object>() { _createdDefinition }, null, this);
            }
            SelectDefinition(_createdDefinition);
        }

        #endregion
    }
}
