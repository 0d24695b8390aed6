using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.ImportFilters.UndoableCommands
{
    /// <summary>
    /// Puts imported samples into the project as one undoable step. Each sample goes into the well
    /// named by its <see cref="SampleImport.Well"/>: an empty position is added to the sample area
    /// (which creates its sample, and the area itself when the project has none), a position of
    /// the sample area keeps its sample. The sample then takes the imported name, id and
    /// concentration (values that were not imported are left as they are), its plate takes the
    /// imported plate id, and the sample joins its sample groups; groups that are not yet in the
    /// sample area (new groups from the import file) are added to it first.
    /// </summary>
    public class ImportSamplesUndoableCmd : CUndoableCommand
    {
        /// <summary>
        /// The values of a sample before the import, to restore them on undo.
        /// </summary>
        private class SampleValues
        {
            public Sample Sample { get; set; }
            public string DisplayName { get; set; }
            public string Id { get; set; }
            public double Concentration { get; set; }
        }

        private readonly IApplicationController _applicationController;
        private readonly List<SampleImport> _sampleImports;
        private readonly CultureInfo _enCulture = new CultureInfo("en-US");

        private FunctionalAreaAddPositionsCommand _addPositionsCommand;
        private readonly List<KeyValuePair<SampleImport, Sample>> _importedSamples = new List<KeyValuePair<SampleImport, Sample>>();
        private readonly List<SampleValues> _oldSampleValues = new List<SampleValues>();
        private readonly Dictionary<Plate, string> _oldPlateIds = new Dictionary<Plate, string>();
        private readonly List<SampleGroup> _addedSampleGroups = new List<SampleGroup>();
        private readonly List<SampleGroupAddSamplesCommand> _sampleGroupAddSamplesCommands = new List<SampleGroupAddSamplesCommand>();
        private SampleArea _sampleArea;

        /// <summary>
        /// Whether adding the samples to their groups warns when too few reaction positions are
        /// left for the reactions of the groups. True by default.
        /// </summary>
        public bool ShouldShowNotEnoughReactionPositionsLeftWarningMessage { get; set; }

        public ImportSamplesUndoableCmd(IEnumerable<SampleImport> sampleImports, IApplicationController applicationController)
        {
            _sampleImports = sampleImports.ToList();
            _applicationController = applicationController;
            ShouldShowNotEnoughReactionPositionsLeftWarningMessage = true;
        }

        public override void Execute()
        {
            Project project = _applicationController.GetCurrentProject();
            BasePlate basePlate = project.Robot.BasePlate;

            var positions = new List<Position>();
            foreach (SampleImport sampleImport in _sampleImports)
            {
                positions.Add(basePlate.GetPositionForWellName(sampleImport.Well));
            }

            // Empty positions join the sample area, which gives them their samples.
            List<Position> positionsToAdd = positions.Where(p => p.FunctionalArea == null).Distinct().ToList();
            _sampleArea = project.FindFunctionalArea<SampleArea>();
            if (positionsToAdd.Count > 0)
            {
                _addPositionsCommand = new FunctionalAreaAddPositionsCommand(_sampleArea ?? new SampleArea(), positionsToAdd.AsReadOnly(),
                    _applicationController, false, false);
                _addPositionsCommand.Execute();
                _sampleArea = project.FindFunctionalArea<SampleArea>();
            }

            for (int i = 0; i < _sampleImports.Count; i++)
            {
                Sample sample = (positions[i].Allocation as Well).Content as Sample;
                _importedSamples.Add(new KeyValuePair<SampleImport, Sample>(_sampleImports[i], sample));
                _oldSampleValues.Add(new SampleValues
                {
                    Sample = sample,
                    DisplayName = sample.DisplayName,
                    Id = sample.Id,
                    Concentration = sample.Concentration
                });

                Plate plate = positions[i].Plate;
                if (!string.IsNullOrEmpty(_sampleImports[i].NewPlateId) && !_oldPlateIds.ContainsKey(plate))
                {
                    _oldPlateIds.Add(plate, plate.PlateId);
                }
            }

            ApplyImportedValues();

            // The groups in the order they first appear in the import, each with its samples in
            // import order.
            var samplesOfGroups = new List<KeyValuePair<SampleGroup, List<ModelBase>>>();
            foreach (KeyValuePair<SampleImport, Sample> importedSample in _importedSamples)
            {
                foreach (SampleGroup sampleGroup in importedSample.Key.SampleGroups)
                {
                    List<ModelBase> samplesOfGroup = samplesOfGroups.Where(g => g.Key == sampleGroup).Select(g => g.Value).FirstOrDefault();
                    if (samplesOfGroup == null)
                    {
                        samplesOfGroup = new List<ModelBase>();
                        samplesOfGroups.Add(new KeyValuePair<SampleGroup, List<ModelBase>>(sampleGroup, samplesOfGroup));
                    }
                    if (!samplesOfGroup.Contains(importedSample.Value))
                    {
                        samplesOfGroup.Add(importedSample.Value);
                    }
                }
            }

            foreach (KeyValuePair<SampleGroup, List<ModelBase>> samplesOfGroup in samplesOfGroups)
            {
                if (!_sampleArea.PositionGroups.Contains(samplesOfGroup.Key))
                {
                    _addedSampleGroups.Add(samplesOfGroup.Key);
                }
            }
            AddNewSampleGroups();

            foreach (KeyValuePair<SampleGroup, List<ModelBase>> samplesOfGroup in samplesOfGroups)
            {
                var addSamplesCommand = new SampleGroupAddSamplesCommand(_applicationController, samplesOfGroup.Value, samplesOfGroup.Key);
                addSamplesCommand.ShouldShowNotEnoughReactionPositionsLeftWarningMessage = ShouldShowNotEnoughReactionPositionsLeftWarningMessage;
                addSamplesCommand.ShouldNotify = false;
                addSamplesCommand.Execute();
                _sampleGroupAddSamplesCommands.Add(addSamplesCommand);
            }

            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AddRemove, ImportedSamples, null, this);
            }
        }

        public override void UndoExecute()
        {
            // Reverse order of Execute: groups, values, positions.
            for (int i = _sampleGroupAddSamplesCommands.Count - 1; i >= 0; i--)
            {
                _sampleGroupAddSamplesCommands[i].UndoExecute();
            }

            foreach (SampleGroup sampleGroup in _addedSampleGroups)
            {
                _sampleArea.RemovePositionGroup(sampleGroup);
            }

            foreach (SampleValues oldValues in _oldSampleValues)
            {
                oldValues.Sample.DisplayName = oldValues.DisplayName;
                oldValues.Sample.Id = oldValues.Id;
                oldValues.Sample.Concentration = oldValues.Concentration;
            }

            foreach (KeyValuePair<Plate, string> oldPlateId in _oldPlateIds)
            {
                oldPlateId.Key.PlateId = oldPlateId.Value;
            }

            if (_addPositionsCommand != null)
            {
                _addPositionsCommand.UndoExecute();
            }

            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AddRemove, null, ImportedSamples, this);
            }
        }

        public override void RedoExecute()
        {
            if (_addPositionsCommand != null)
            {
                _addPositionsCommand.RedoExecute();
                _sampleArea = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
            }

            ApplyImportedValues();

            AddNewSampleGroups();

            foreach (SampleGroupAddSamplesCommand addSamplesCommand in _sampleGroupAddSamplesCommands)
            {
                addSamplesCommand.RedoExecute();
            }

            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AddRemove, ImportedSamples, null, this);
            }
        }

        /// <summary>
        /// The samples the import went into.
        /// </summary>
        private List<object> ImportedSamples
        {
            get { return _importedSamples.Select(s => (object)s.Value).ToList(); }
        }

        /// <summary>
        /// Gives the samples the imported name, id and concentration, and their plates the imported
        /// plate ids. Values that were not imported (empty or null) or a concentration that is not a
        /// number leave the sample's value as it is.
        /// </summary>
        private void ApplyImportedValues()
        {
            foreach (KeyValuePair<SampleImport, Sample> importedSample in _importedSamples)
            {
                SampleImport sampleImport = importedSample.Key;
                Sample sample = importedSample.Value;

                if (!string.IsNullOrEmpty(sampleImport.DisplayName))
                {
                    sample.DisplayName = sampleImport.DisplayName;
                }
                if (!string.IsNullOrEmpty(sampleImport.Id))
                {
                    sample.Id = sampleImport.Id;
                }
                double concentration;
                if (sampleImport.Concentration != null
                    && double.TryParse(sampleImport.Concentration, NumberStyles.Float, _enCulture, out concentration))
                {
                    sample.Concentration = concentration;
                }
                if (!string.IsNullOrEmpty(sampleImport.NewPlateId))
                {
                    sample.Well.Position.Plate.PlateId = sampleImport.NewPlateId;
                }
            }
        }

        /// <summary>
        /// Adds the sample groups that the import brought to the sample area.
        /// </summary>
        private void AddNewSampleGroups()
        {
            foreach (SampleGroup sampleGroup in _addedSampleGroups)
            {
                _sampleArea.AddPositionGroup(sampleGroup);
            }
        }
    }
}
