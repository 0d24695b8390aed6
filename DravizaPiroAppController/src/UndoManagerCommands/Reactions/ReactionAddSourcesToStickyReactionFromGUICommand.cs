/*
 * Turns the chosen items into transport sources and adds one new component to the reaction for
 * each accepted source. A ReactionDefinitionsStoreCommand brackets the change: it records the
 * reaction positions before anything changes, rearranges them afterwards and restores them on
 * undo. The component objects kept in _addedComponents are removed on undo and added back on redo,
 * so redo creates no new components.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// Adds the sources the user chose in the user interface (transport sources, or positions whose
    /// wells hold one) as components to a sticky reaction. Sources the reaction does not accept
    /// (see ReactionDefinition.IsSourceValid) are left out. Undo removes the added components and
    /// restores the reaction positions.
    /// </summary>
    public class ReactionAddSourcesToStickyReactionFromGUICommand : CUndoableCommand
    {
        private readonly ReactionDefinition _reaction;
        private readonly List<ModelBase> _sources;
        private readonly IApplicationController _applicationController;
        /// <summary>
        /// Holds the components added by the last Execute, in the order they were added.
        /// </summary>
        private readonly List<ReactionComponent> _addedComponents = new List<ReactionComponent>();
        /// <summary>
        /// A new one is made in each Execute, so undo and redo depend on Execute having run first.
        /// </summary>
        private ReactionDefinitionsStoreCommand _storeCommand;

        public ReactionAddSourcesToStickyReactionFromGUICommand(ReactionDefinition reaction, IEnumerable<ModelBase> sources, IApplicationController applicationController)
        {
            _reaction = reaction;
            // The sources are copied into a list, so later changes to the caller's collection, or
            // a lazy query being evaluated again, do not change what Execute reads.
            _sources = new List<ModelBase>(sources);
            _applicationController = applicationController;
        }

        public override void Execute()
        {
            _storeCommand = new ReactionDefinitionsStoreCommand(_applicationController);
            // The positions are recorded before any component is added.
            _storeCommand.Execute();

            _addedComponents.Clear();
            foreach (ModelBase item in _sources)
            {
                ITransportSource source = item as ITransportSource;
                Position position = item as Position;
                // A Position is unwrapped to its well's content. If the position holds no well, or
                // the content is not a transport source, source stays null and the item is
                // skipped.
                if (source == null && position != null && position.Allocation is Well)
                {
                    source = (position.Allocation as Well).Content as ITransportSource;
                }
                // Items that cannot be resolved or are not valid are skipped silently. If none
                // pass, no component is added, but positions are still rearranged and a
                // notification is sent.
                if (source == null || !_reaction.IsSourceValid(source))
                {
                    continue;
                }

                ReactionComponent component = new ReactionComponent();
                component.DisplayName = _reaction.DisplayName;
                component.Source = source;
                _reaction.AddComponent(component);
                _addedComponents.Add(component);
            }

            // The positions are rearranged once, after all components have been added.
            _storeCommand.RearrangePositions();
            Notify();
        }

        public override void UndoExecute()
        {
            // Components are removed from last to first, the reverse of the order they were added
            // in.
            for (int i = _addedComponents.Count - 1; i >= 0; i--)
            {
                _reaction.RemoveComponent(_addedComponents[i]);
            }
            // The components are removed first, and then the store command puts the positions back
            // as they were recorded.
            _storeCommand.UndoExecute();
            Notify();
        }

        public override void RedoExecute()
        {
            // Redo mirrors undo in reverse order: first the positions are restored, then the same
            // components are added back in their original order, and then the positions are
            // rearranged.
            _storeCommand.RedoExecute();
            foreach (ReactionComponent component in _addedComponents)
            {
                _reaction.AddComponent(component);
            }
            _storeCommand.RearrangePositions();
            Notify();
        }

        private void Notify()
        {
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionUpdated,
                    new List<object> { _reaction }, null, this);
            }
        }
    }
}
