/*
 * Undoable creation of a StorageComponent on a storage definition, together with the selection
 * changes that follow. Execute uses the given transport source, or, if none is given and the
 * storage has no sample, the first sample source of the project's StorageArea, recording a
 * StorageUpdateUCmd for that change. If no source results, nothing is added. Otherwise it adds the
 * component, rearranges the storage area, selects the storage and makes the new component the only
 * selected transport. Undo and redo reuse the created component and a StorageDefinitionStoreUCmd
 * to restore the area, and report the positions captured before each change.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Storages
{
    public class StorageComponentCreateUCmd : CUndoableCommand
    {
        readonly IApplicationController _appController;
        readonly StorageDefinition _storage;
        /// <summary>
        /// Transports that were selected before Execute; UndoExecute selects them again.
        /// </summary>
        readonly List<FluidTransport> _oldSelectedItems = new List<FluidTransport>();
        readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");

        /// <summary>
        /// Created once in Execute and re-added by RedoExecute, so redo restores the same instance
        /// that selection and notifications refer to.
        /// </summary>
        StorageComponent _newComponent;
        ITransportSource _transportSource;
        StorageDefinitionStoreUCmd _storageDefinitionStoreCommand;
        /// <summary>
        /// Area positions read just before each change; sent as the removed elements of DataChanged
        /// and exposed through PreviousStorageAreaPositions.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<Position> _previousStorageAreaPositions;
        StorageUpdateUCmd _storageUpdateCommand;
        bool _doNotify = true;

        public StorageComponentCreateUCmd(IApplicationController appController, StorageDefinition storage, bool doNotify = true, ITransportSource transportSource = null)
        {
            _appController = appController;
            _storage = storage;
            _doNotify = doNotify;
            _transportSource = transportSource;
            // Built with only the controller. UndoExecute calls its Execute and
            // RearrangePositions, and RedoExecute calls its UndoExecute.
            _storageDefinitionStoreCommand = new StorageDefinitionStoreUCmd(_appController);
        }

        public override void Execute()
        {
            StorageArea storageArea = _appController.GetCurrentProject().FindFunctionalArea<StorageArea>();
            ITransportSource transSource = null;
            // A source is looked up only when none was passed. A storage without a sample takes
            // SampleSources[0]; if it already has a sample or there are no sample sources,
            // transSource stays null.
            if (_transportSource == null)
            {
                // check at first, if the current storage has samples
                if (_storage.HasSample == false && storageArea.SampleSources.Count > 0)
                {
                    // get first available sample and update storage
                    transSource = storageArea.SampleSources[0];
                    // The store is taken from the storage as it is now. Undo and redo later call
                    // the update command's UndoExecute and RedoExecute.
                    StorageDataStore store = new StorageDataStore(_storage);
                    _storageUpdateCommand = new StorageUpdateUCmd(store, _storage, _appController);
                    // we need to avoid twice notification
                    _storageUpdateCommand.ShouldNotify = false;
                    _storageUpdateCommand.Execute();
                }
            }
            else
                transSource = _transportSource;

            if (transSource != null)
            {
                StorageComponent component = new StorageComponent();
                component.DisplayName = _storage.DisplayName;
                component.Source = transSource;
                _storage.AddComponent(component);
                // Read after the component is added but before the area rearranges.
                _previousStorageAreaPositions = (_storage.ContentArea as StorageArea).Positions;
                // A false result only raises a warning; the component stays added and Execute goes
                // on.
                if (((StorageArea)_storage.ContentArea).RearrangePositions() == false)
                {
                    string canNotCreateAnotherSamplesMessage = _moduleTexts.GetText("StorageLessPositionsThanSamples", "The number of storage positions is smaller than the number of samples. Please create a bigger storage.");
                    _appController.ShowWarningMessageDialog(canNotCreateAnotherSamplesMessage, false);
                }
                _newComponent = component;

                // Recorded before the selection changes below, so undo can put these transports
                // back.
                foreach (FluidTransport transport in _appController.SelectedTransports)
                    _oldSelectedItems.Add(transport);

                {
                    // Runs the nested selection command for the storage with notification off, so
                    // only the two notifications below are raised.
                    var command = new SelectAndDeselectItemCommand(_appController, _storage, false, this);
                    command.ShouldNotify = false;
                    command.Execute();

                    _appController.ClearSelectedTransports();
                    _appController.AddSelectedTransport(_newComponent);
                    if (_doNotify)
                    {
                        // The storage is sent as the added element and the earlier positions as
                        // the removed elements, with the ReactionUpdated hint.
                        _appController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                                         DataChangedHint.ReactionUpdated,
                                                                         ListHelper.GetList(_storage),
                                                                         _previousStorageAreaPositions,
                                                                         this);
                        _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _newComponent);
                    }
                }
            }
        }

        public override void UndoExecute()
        {
            // Read before the component is removed, so the notification reports the area as it
            // stood with the component.
            _previousStorageAreaPositions = _storage.ContentArea.Positions;
            // restore old storage area
            _storageDefinitionStoreCommand.Execute();

            // restore old selection
            _appController.ClearSelectedTransports();

            // this is different from redo, since here we can have a sample added, which is removed together with the component
            _storage.RemoveComponent(_newComponent);
            try
            {
                // Any exception from rearranging is shown in an error dialog, and undo still
                // restores the selection and the sample update.
                _storageDefinitionStoreCommand.RearrangePositions();
            }
            catch (Exception ex)
            {
                _appController.ShowErrorMessageDialog(ex.Message, ex);
            }
            foreach (FluidTransport transport in _oldSelectedItems)
                _appController.AddSelectedTransport(transport);

            if (_storageUpdateCommand != null)
            {
                _storageUpdateCommand.UndoExecute();
            }

            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                                 DataChangedHint.ReactionUpdated,
                                                                 ListHelper.GetList(_storage),
                                                                 _previousStorageAreaPositions,
                                                                 this);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, null);
            }
        }

        public override void RedoExecute()
        {
            // Re-adds the instance created by Execute; redo performs no new source lookup.
            _storage.AddComponent(_newComponent);
            try
            {
                _previousStorageAreaPositions = _storage.ContentArea.Positions;
                // A FunctionalAreaFullException here becomes a warning, and the component stays
                // added.
                _storageDefinitionStoreCommand.UndoExecute();
            }
            catch (FunctionalAreaFullException)
            {
                string canNotCreateAnotherSamplesMessage = _moduleTexts.GetText("StorageLessPositionsThanSamples", "The number of storage positions is smaller than the number of samples. The conflict can be resolved by adding positions to the storage.");
                _appController.ShowWarningMessageDialog(canNotCreateAnotherSamplesMessage, false);
            }

            // The stored update is applied again, by its RedoExecute, during redo.
            if (_storageUpdateCommand != null)
            {
                _storageUpdateCommand.RedoExecute();
            }

            // Unlike Execute, redo does not reselect the storage; it only makes the component the
            // selected transport.
            _appController.ClearSelectedTransports();
            _appController.AddSelectedTransport(_newComponent);
            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                                 DataChangedHint.ReactionUpdated,
                                                                 ListHelper.GetList(_storage),
                                                                 _previousStorageAreaPositions,
                                                                 this);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _newComponent);
            }
        }

        /// <summary>
        /// Null until an Execute call finds a transport source.
        /// </summary>
        public StorageComponent CreatedComponent
        {
            get
            {
                return _newComponent;
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<Position> PreviousStorageAreaPositions
        {
            get
            {
                return _previousStorageAreaPositions;
            }
        }
    }
}
