using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// Adds a component to a reaction and selects it. Without a given source, a reaction that has
    /// no sample yet takes the first valid sample source of the reaction area; otherwise the first
    /// valid source (reaction sources first, then sample sources) is taken. The reaction area is
    /// rearranged; undo removes the component and restores the reaction positions.
    /// </summary>
    public class ReactionComponentCreateCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        private readonly ReactionDefinition _reaction;
        private readonly bool _doNotify;
        private readonly ITransportSource _transportSource;
        private readonly List<FluidTransport> _oldSelectedTransports = new List<FluidTransport>();

        private ReactionComponent _newComponent;
        private int _componentIndex;
        private ReactionDefinitionsStoreCommand _storeCommand;

        /// <summary>
        /// transportSource null means the source is chosen automatically; doNotify false leaves the
        /// change events to the caller.
        /// </summary>
        public ReactionComponentCreateCommand(IApplicationController appController, ReactionDefinition reaction, bool doNotify = true, ITransportSource transportSource = null)
        {
            _appController = appController;
            _reaction = reaction;
            _doNotify = doNotify;
            _transportSource = transportSource;
        }

        public override void Execute()
        {
            ITransportSource source = _transportSource ?? FindSource();
            if (source == null)
            {
                return;
            }

            _storeCommand = new ReactionDefinitionsStoreCommand(_appController);
            _storeCommand.Execute();

            _newComponent = new ReactionComponent();
            _newComponent.DisplayName = _reaction.DisplayName;
            _newComponent.Source = source;
            _reaction.AddComponent(_newComponent);
            _componentIndex = _reaction.Components.IndexOf(_newComponent);

            _storeCommand.RearrangePositions();

            _oldSelectedTransports.Clear();
            _oldSelectedTransports.AddRange(_appController.SelectedTransports);
            SelectNewComponent();
        }

        private ITransportSource FindSource()
        {
            ReactionArea area = _reaction.ContentArea as ReactionArea;
            if (area == null)
            {
                return null;
            }

            bool needsNoSample = _reaction.IsSticky && _reaction.ShouldAllowMixDispensationWithoutSamples;
            if (!_reaction.HasSample && !needsNoSample)
            {
                return area.SampleSources.FirstOrDefault(s => _reaction.IsSourceValid(s));
            }

            return area.ReactionSources.Concat(area.SampleSources).FirstOrDefault(s => _reaction.IsSourceValid(s));
        }

        private void SelectNewComponent()
        {
            _appController.ClearSelectedTransports();
            _appController.AddSelectedTransport(_newComponent);
            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionUpdated,
                    new List<object> { _reaction }, null, this);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _newComponent);
            }
        }

        public override void UndoExecute()
        {
            if (_newComponent == null)
            {
                return;
            }

            _reaction.RemoveComponent(_newComponent);
            _storeCommand.UndoExecute();

            _appController.ClearSelectedTransports();
            foreach (FluidTransport transport in _oldSelectedTransports)
            {
                _appController.AddSelectedTransport(transport);
            }

            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionUpdated,
                    new List<object> { _reaction }, null, this);
                _appController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, null);
            }
        }

        /// <summary>
        /// Adds the same component object back, so references held by other commands stay valid.
        /// </summary>
        public override void RedoExecute()
        {
            if (_newComponent == null)
            {
                return;
            }

            _storeCommand.RedoExecute();
            _reaction.AddComponent(_newComponent, _componentIndex);
            _storeCommand.RearrangePositions();
            SelectNewComponent();
        }
    }
}
