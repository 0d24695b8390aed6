/*
 * Adds one component to a mix, taking its source from the project's MixArea, and makes that
 * component the only selected transport. Execute records the highlighted items and selected
 * transports so that undo can restore them. UndoExecute removes the component, and RedoExecute
 * adds the same component object back. When no source is found, nothing changes and undo and redo
 * do nothing, because _newComponent stays null.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixComponentCreateCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        private readonly Mix _mix;
        private MixComponent _newComponent;
        private readonly object _sender;
        private readonly List<FluidTransport> _oldSelectedItems = new List<FluidTransport>();
        private readonly List<ModelBase> _oldHighlightedItems = new List<ModelBase>();

        public MixComponentCreateCommand(IApplicationController appController, Mix mix, object sender)
        {
            _appController = appController;
            _mix = mix;
            _sender = sender;
        }

        public override void Execute()
        {
            // Highlighted items are recorded before any early return, so they are stored even when
            // no component is created.
            foreach (var item in _appController.HighlightedItems)
            {
                _oldHighlightedItems.Add(item);
            }

            var mixingLayer = _appController.GetCurrentProject().FindFunctionalArea<MixArea>();
            // With no mix sources the command returns before creating anything, leaving
            // _newComponent null.
            if (mixingLayer.MixSources.Count <= 0)
            {
                return;
            }

            var existingSources = new List<ITransportSource>();
            foreach (var comp in _mix.Components)
            {
                existingSources.Add(comp.Source);
            }

            ITransportSource possibleSource = null;
            // Takes the first source not yet used by this mix; a Mix source is accepted only if it
            // is not this mix and would not create a cycle. Example: sources [A, M1, B] with A in
            // use and M1 cyclic gives B.
            foreach (var mixSource in mixingLayer.MixSources)
            {
                if (!existingSources.Contains(mixSource))
                {
                    if (mixSource is Mix)
                    {
                        if (!ReferenceEquals(mixSource as Mix, _mix) && !FluidTransport.CreatesCyclicTransport(mixSource, _mix))
                        {
                            possibleSource = mixSource;
                            break;
                        }
                        continue;
                    }

                    possibleSource = mixSource;
                    break;
                }
            }

            if (possibleSource == null)
            {
                // If every source is used or rejected, the first mix source that is neither this
                // mix nor a cyclic source is used; that may duplicate a source.
                possibleSource = mixingLayer.MixSources.FirstOrDefault(mixSource => !FluidTransport.CreatesCyclicTransport(mixSource, _mix));
            }

            // CreateComponent is called before the source is known, so the no-source branch has to
            // remove the component again.
            var comp1 = _mix.CreateComponent();
            if (possibleSource != null)
            {
                comp1.Source = possibleSource;
            }
            else
            {
                // If no source is left, no component is added.
                _mix.RemoveComponent(comp1);
                return;
            }

            _newComponent = comp1;

            // Selected transports are recorded only on the success path, just before the selection
            // is replaced.
            foreach (var selectedItem in _appController.SelectedTransports)
            {
                _oldSelectedItems.Add(selectedItem);
            }

            _appController.ClearSelectedTransports();
            _appController.AddSelectedTransport(_newComponent);

            // Marked items are reevaluated after every change to the selection, here and in undo
            // and redo.
            _appController.EvaluateMarkedItems();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _mix, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _newComponent, _sender);
            }
        }

        /// <summary>
        /// Undo clears both selection and highlights before removing the component, then restores
        /// the recorded lists.
        /// </summary>
        public override void UndoExecute()
        {
            if (_newComponent == null)
                return;

            _appController.ClearSelectedTransports();
            _appController.ClearHighlightedItems();

            _mix.RemoveComponent(_newComponent);

            foreach (var item in _oldSelectedItems)
                _appController.AddSelectedTransport(item);

            foreach (var item in _oldHighlightedItems)
                _appController.AddHighlightedItem(item);

            _appController.EvaluateMarkedItems();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _mix, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, null, _sender);
            }
        }

        /// <summary>
        /// Adds back the same component object without recording the selection again; highlighted
        /// items are left as they are.
        /// </summary>
        public override void RedoExecute()
        {
            if (_newComponent == null)
                return;

            _mix.AddComponent(_newComponent);
            _appController.ClearSelectedTransports();
            _appController.AddSelectedTransport(_newComponent);

            _appController.EvaluateMarkedItems();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _mix, _sender);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _newComponent, _sender);
            }
        }

        /// <summary>
        /// Null when Execute found no usable source or has not run.
        /// </summary>
        public MixComponent CreatedComponent
        {
            get { return _newComponent; }
        }
    }
}
