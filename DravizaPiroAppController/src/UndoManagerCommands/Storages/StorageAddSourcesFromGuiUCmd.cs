using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    /// <summary>
    /// Adds one to more sources via the GUI to the storage definition.
    /// </summary>
    public class StorageAddSourcesFromGuiUCmd : CUndoableCommand
    {
        /// <summary>
        /// A reference to the storage definition.
        /// </summary>
        private StorageDefinition _storageDefinition;

        /// <summary>
        /// A list of sources to link to the definiton.
        /// </summary>
        private List<ModelBase> _sources;

        /// <summary>
        /// A reference to the application controller.
        /// </summary>
        private IApplicationController _applicationController;

        /// <summary>
        /// Stores the storage component which has been created or updated.
        /// </summary>
        private StorageComponent _storageComponent = null;

        /// <summary>
        /// A command to create or update a sample group containing all chosen positions.
        /// </summary>
        private SampleGroupAddCommand _sampleGroupAddCommand = null;

        private StorageComponentUpdateUCmd _storageComponentUpdateUCmd = null;

        private StorageComponentCreateUCmd _storageComponentCreateUCmd = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageAddSourcesFromGuiUCmd"/> class.
        /// </summary>
        /// <param name="storageDefinition">The storage definition.</param>
        /// <param name="sources">A list of sources</param>
        /// <param name="applicationController">The application controller.</param>
        public StorageAddSourcesFromGuiUCmd(StorageDefinition storageDefinition, IEnumerable<ModelBase> sources, IApplicationController applicationController)
        {
            _storageDefinition = storageDefinition;
            // The sources are copied here; Execute later replaces this field with the created or
            // reused sample group or content area.
            _sources = sources.ToList<ModelBase>();
            _applicationController = applicationController;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            List<ModelBase> newSources = new List<ModelBase>();
            List<Position> positions = new List<Position>();

            // get all positions for the samples given
            if (ListCompareTools.Contains(_sources, typeof(Sample)) == true)
            {
                // Samples contribute the position of their well, so a sample and its own position
                // may both end up in the list.
                positions.AddRange(_sources.Where(s => s is Sample)
                    .Select(s => (s as Sample).Well.Position));
            }

            // add all pre-selected positions
            if (ListCompareTools.Contains(_sources, typeof(Position)) == true)
            {
                positions.AddRange(_sources.Where(s => s is Position)
                    .Select(s => (s as Position)));
            }

            // add contents of all pre-selected sample gorups
            if (positions.Count > 0 && ListCompareTools.ContainsExactly(_sources, typeof(SampleGroup)) == true)
            {
                foreach (ModelBase m in _sources)
                {
                    // An exact type test, so subclasses of SampleGroup are not expanded here.
                    if (m.GetType() == typeof(SampleGroup))
                    {
                        positions.AddRange((m as PositionGroup).Positions);
                    }
                }
            }

            SampleGroup sg = null;
            // Any chosen position leads to one new sample group holding all of them; with none, an
            // existing selected group is reused and nothing new is created.
            if (positions.Count > 0)
            {
                // if there are any positions, create sample group
                _sampleGroupAddCommand = new SampleGroupAddCommand(positions, false);
                _sampleGroupAddCommand.Execute();
                sg = _sampleGroupAddCommand.AddedSampleGroup;
                if (_sampleGroupAddCommand.AddedSampleGroup != null)
                {
                    newSources.Add(_sampleGroupAddCommand.AddedSampleGroup);
                }
            }
            else
            {
                // if there are already sample groups, do not create a new one
                foreach (ModelBase m in _sources)
                {
                    // With several selected groups, the last one becomes the source while every
                    // group's content area is added to newSources.
                    if (m.GetType() == typeof(SampleGroup))
                    {
                        sg = (SampleGroup)m;
                        newSources.Add(sg.ContentArea);
                    }
                }
            }

            // set the sources
            _sources = newSources;

            // A named definition already owns a sample component, which is updated in place;
            // otherwise a new component is created pointing at the group.
            if (_storageDefinition.HasSample == true)
            {
                // named definition
                StorageComponent sampleClone = _storageDefinition.GetSampleComponent().Clone() 
                    as StorageComponent;
                _storageDefinition.GetSampleComponent().Source = sg;
                _storageComponentUpdateUCmd = new StorageComponentUpdateUCmd(sampleClone, _storageDefinition.GetSampleComponent(), _applicationController);
                _storageComponentUpdateUCmd.ShouldNotify = false;
                // Notification is off on the inner command; this command raises its own events
                // once below.
                _storageComponentUpdateUCmd.Execute();
                _storageComponent = _storageDefinition.GetSampleComponent();
            }
            else
            {
                // unnamed definition
                _storageComponentCreateUCmd = new StorageComponentCreateUCmd(_applicationController, _storageDefinition, 
                    false, sg);
                _storageComponentCreateUCmd.Execute();
                _storageComponent = _storageComponentCreateUCmd.CreatedComponent;
            }

            if (ShouldNotify == true)
            {
                // inform
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.StorageComponentUpdated,
                    ListHelper.GetList(_storageComponent),
                    null,
                    this);

                // notify
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.SelectionChanged, null, this);
            }
        }
        
        /// <summary>
        /// Undo runs in the reverse order of Execute: the component changes are reverted before the
        /// sample group they point to is removed.
        /// </summary>
        public override void UndoExecute()
        {
            // remove or revert the "new" component
            if (_storageComponentCreateUCmd != null)
            {
                _storageComponentCreateUCmd.UndoExecute();
            }

            // revert the "new" component
            if (_storageComponentUpdateUCmd != null)
            {
                // Only one of the create and update commands is set by Execute, so at most one of
                // these branches runs.
                _storageComponentUpdateUCmd.UndoExecute();
            }

            // sample group
            if (_sampleGroupAddCommand != null)
            {
                _sampleGroupAddCommand.UndoExecute();
            }

            if (ShouldNotify == true)
            {
                // inform
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.StorageComponentUpdated,
                    ListHelper.GetList(_storageComponent),
                    null,
                    this);

                // notify
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.SelectionChanged, null, this);
            }
        }

        /// <summary>
        /// Redo repeats Execute's order, recreating the sample group before the component that
        /// refers to it.
        /// </summary>
        public override void RedoExecute()
        {
            // sample group
            if (_sampleGroupAddCommand != null)
            {
                _sampleGroupAddCommand.RedoExecute();
            }

            // un-revert the "new" component
            if (_storageComponentUpdateUCmd != null)
            {
                _storageComponentUpdateUCmd.RedoExecute();
            }

            // un-remove or un-revert the "new" component
            if (_storageComponentCreateUCmd != null)
            {
                _storageComponentCreateUCmd.RedoExecute();
            }

            if (ShouldNotify == true)
            {
                // inform
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.DataChanged,
                    DataChangedHint.StorageComponentUpdated,
                    ListHelper.GetList(_storageComponent),
                    null,
                    this);

                // notify
                _applicationController.NotifyDataChanged(
                    DataChangedEvents.SelectionChanged, null, this);
            }
        }
    }
}
