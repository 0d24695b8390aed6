/*
 * Applies a parsed volume import to the current project as one undoable command. Execute walks
 * each target composition: it turns an empty well into a new mix through a mix area, sets the
 * target mix's volume detection and per-reaction volume, then creates, updates or removes one mix
 * component per source according to the imported volume. Each step is a separate sub-command, run
 * with notifications off and recorded in _undoableCommandCollection in execution order.
 * UndoExecute and RedoExecute delegate to that collection, and all three methods end by raising
 * one CurrentProjectChanged notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Draviza.Common.UndoManager;

using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;

namespace VolumeImportFilter.UndoableCommands
{
    public class VolumeImportUCmd : CUndoableCommand
    {
        #region private Members

        private VolumeImportResult _importResult;
        IApplicationController _applicationController;
        /// <summary>
        /// Collects each executed sub-command so that undo and redo can replay them.
        /// </summary>
        private CUndoableCommandCollection _undoableCommandCollection = new CUndoableCommandCollection();

        /// <summary>
        /// Records the target content touched by Execute, one entry per composition.
        /// </summary>
        private readonly List<Content> _updatedTargets = new List<Content>();

        #endregion

        public VolumeImportUCmd(IApplicationController appController, VolumeImportResult importResult)
        {
            _applicationController = appController;
            _importResult = importResult;
        }

        public override void Execute()
        {
            Project project = _applicationController.GetCurrentProject();
            foreach (var composition in _importResult.Composition)
            {
                Position position = composition.TargetPosition;
                // A non-well target stops Execute with a VolumeImportException. Sub-commands
                // already run for earlier compositions stay recorded in the collection.
                if (position.Allocation as Well == null)
                {
                    throw new VolumeImportException("invalidTargetPosition");
                }

                Content content = (position.Allocation as Well).Content;
                if (content as Mix != null)
                {
                    // Mix aktualisieren => VolumePerReaction setzen
                    Mix originalMix = ((Mix)content).Clone() as Mix;

                    (content as Mix).VolumeDetection = MixVolumeDetection.Calculated;

                    (content as Mix).VolumePerReaction = 15000;
                    // The clone taken before the edits is the old state handed to
                    // MixUpdateCommand, and the edited live mix is the new state.
                    // VolumePerReaction is set to 15000 for every imported target.
                    MixUpdateCommand mixUpdateCmd =
                        new MixUpdateCommand(originalMix, content as Mix, _applicationController);
                    // Notifications are held back for each sub-command; Execute raises a single
                    // notification after all compositions are done.
                    mixUpdateCmd.ShouldNotify = false;

                    mixUpdateCmd.Execute();
                    _undoableCommandCollection.AddCommand(mixUpdateCmd);
                }
                else if (content == null)
                {
                    // An empty well is first added to a new MixArea, which fills it. The content
                    // is then read back and treated as a Mix for the same update as above.
                    var addPositionCmd = new FunctionalAreaAddPositionsCommand(new MixArea(), ListHelper.GetList(position).AsReadOnly(), _applicationController, false, false);
                    addPositionCmd.Execute();
                    _undoableCommandCollection.AddCommand(addPositionCmd);
                    content = (position.Allocation as Well).Content;

                    Mix originalMix = ((Mix)content).Clone() as Mix;
                    (content as Mix).VolumeDetection = MixVolumeDetection.Calculated;
                    (content as Mix).VolumePerReaction = 15000;
                    MixUpdateCommand mixUpdateCmd =
                        new MixUpdateCommand(originalMix, content as Mix, _applicationController);
                    mixUpdateCmd.ShouldNotify = false;

                    mixUpdateCmd.Execute();
                    _undoableCommandCollection.AddCommand(mixUpdateCmd);
                }

                _updatedTargets.Add(content);

                // jede SourceContent aktualisieren bzw erstellen
                ReadOnlyCollection<ContentVolumePair> newComposition = composition.Composition;
                foreach (ContentVolumePair contentVolPair in newComposition)
                {
                    // The existing transports from this source into the target decide the action,
                    // and only the first one found is used.
                    var oldFluidTransports = project.FindFluidTransportsForSourceAndTarget(contentVolPair.Content as ITransportSource,
                                                                      content as ITransportTarget);

                    if (oldFluidTransports.Count > 0)
                    {
                        // A volume of 0 removes the matching component; any other volume
                        // overwrites the existing component's volume.
                        if (contentVolPair.VolumeNanoLiter == 0)
                        {
                            RemoveTransport(oldFluidTransports[0]);
                        }
                        else if (oldFluidTransports[0] as MixComponent != null)
                        {
                            // Falls SourceContent aktualisieren
                            MixComponent originalComponent = (oldFluidTransports[0] as MixComponent).Clone() as MixComponent;
                            (oldFluidTransports[0] as MixComponent).Volume = contentVolPair.VolumeNanoLiter;
                            var mixCompUpdateCmd = new MixComponentUpdateCommand(originalComponent, oldFluidTransports[0] as MixComponent, _applicationController);
                            mixCompUpdateCmd.ShouldNotify = false;

                            mixCompUpdateCmd.Execute();
                            _undoableCommandCollection.AddCommand(mixCompUpdateCmd);
                        }
                    }
                    else
                    {
                        // With no existing transport, a zero volume does nothing. Otherwise an
                        // empty component is created and then filled with source, volume and
                        // display name by a second, separately recorded update.
                        if (contentVolPair.VolumeNanoLiter != 0 && content as Mix != null)
                        {
                            // Falls SourceContent nicht in Mix vorhanden -> neue MixComponent erstellen
                            var addComponentCmd = new MixComponentCreateCommand(_applicationController,
                                                                                content as Mix, this);
                            addComponentCmd.ShouldNotify = false;
                            addComponentCmd.Execute();
                            _undoableCommandCollection.AddCommand(addComponentCmd);

                            MixComponent createdComponent = addComponentCmd.CreatedComponent;

                            MixComponent originalComponent = createdComponent.Clone() as MixComponent;
                            createdComponent.Source = contentVolPair.Content as ITransportSource;
                            createdComponent.Volume = contentVolPair.VolumeNanoLiter;
                            createdComponent.DisplayName = contentVolPair.Content.DisplayName;
                            var mixCompUpCmd = new MixComponentUpdateCommand(originalComponent, createdComponent, _applicationController);
                            mixCompUpCmd.ShouldNotify = false;

                            mixCompUpCmd.Execute();
                            _undoableCommandCollection.AddCommand(mixCompUpCmd);
                        }
                    }
                }
            }

            _applicationController.NotifyDataChanged(DataChangedEvents.CurrentProjectChanged, false);
        }

        public override void UndoExecute()
        {
            _undoableCommandCollection.UndoExecute();

            _applicationController.NotifyDataChanged(DataChangedEvents.CurrentProjectChanged, false);
        }

        public override void RedoExecute()
        {
            _undoableCommandCollection.RedoExecute();

            _applicationController.NotifyDataChanged(DataChangedEvents.CurrentProjectChanged, false);
        }

        /// <summary>
        /// Removes a transport
        /// </summary>
        /// <param name="transport">Transport content</param>
        private void RemoveTransport(FluidTransport transport)
        {
            if (transport.Target as Mix != null)
            {
                Mix targetMix = (transport.Target as Mix);
                // The component is matched by source only, and the first match in the target mix
                // is taken. If none matches, nothing is removed or recorded.
                MixComponent mixComponent = targetMix.Components.Where(c => c.Source == transport.Source).FirstOrDefault();
                if (mixComponent != null)
                {
                    var mixCompRemoveCmd = new MixComponentRemoveCommand(_applicationController, mixComponent, this);
                    mixCompRemoveCmd.ShouldNotify = false;
                    mixCompRemoveCmd.Execute();
                    _undoableCommandCollection.AddCommand(mixCompRemoveCmd);
                }
            }
        }
    }
}
