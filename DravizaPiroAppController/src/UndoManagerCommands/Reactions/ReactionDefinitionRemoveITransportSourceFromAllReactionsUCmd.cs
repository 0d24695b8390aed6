using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// Removes every reaction component fed by the given source (a sample group, standard, mix,
    /// reagent or diluent that is going away) from all reactions and rearranges the reaction
    /// area. Undo puts the same components back at their places and restores the reaction
    /// positions as they were.
    /// </summary>
    public class ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd : CUndoableCommand
    {
        private class RemovedComponent
        {
            public ReactionDefinition Reaction { get; set; }
            public StorageComponent Component { get; set; }
            public int Index { get; set; }
        }

        private readonly IApplicationController _applicationController;
        private readonly ITransportSource _source;
        private readonly List<RemovedComponent> _removedComponents = new List<RemovedComponent>();
        private ReactionDefinitionsStoreCommand _storeCommand;

        public ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(ITransportSource source, IApplicationController applicationController)
        {
            _source = source;
            _applicationController = applicationController;
        }

        /// <summary>
        /// True when the source is a sample group: the reactions are then found as the reactions of
        /// that group, otherwise as the reactions having the source as a component.
        /// </summary>
        public bool IsSampleGroup { get; set; }

        public override void Execute()
        {
            _removedComponents.Clear();
            ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (reactionArea == null)
            {
                return;
            }

            _storeCommand = new ReactionDefinitionsStoreCommand(_applicationController);
            _storeCommand.ShowErrorMessages = false;
            _storeCommand.Execute();

            RemoveComponents(reactionArea);
        }

        private void RemoveComponents(ReactionArea reactionArea)
        {
            IEnumerable<ReactionDefinition> reactions = IsSampleGroup
                ? reactionArea.FindReactionDefinitionsForSampleGroup(_source as PositionGroup)
                : reactionArea.FindReactionDefinitionsForComponent(_source);

            foreach (ReactionDefinition reaction in reactions.ToList())
            {
                foreach (StorageComponent component in reaction.Components.Where(c => c.Source == _source).ToList())
                {
                    _removedComponents.Add(new RemovedComponent
                    {
                        Reaction = reaction,
                        Component = component,
                        Index = reaction.Components.IndexOf(component)
                    });
                    reaction.RemoveComponent(component);
                }
            }

            if (_removedComponents.Count > 0)
            {
                _storeCommand.RearrangePositions();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionUpdated,
                    _removedComponents.Select(r => r.Reaction).Distinct().ToList(), null, this);
            }
        }

        public override void UndoExecute()
        {
            if (_storeCommand == null)
            {
                return;
            }

            // Put back in reverse order of removal, so each saved index is valid again.
            for (int i = _removedComponents.Count - 1; i >= 0; i--)
            {
                RemovedComponent removed = _removedComponents[i];
                removed.Reaction.AddComponent(removed.Component, removed.Index);
            }

            _storeCommand.UndoExecute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionUpdated,
                    _removedComponents.Select(r => r.Reaction).Distinct().ToList(), null, this);
            }
        }

        public override void RedoExecute()
        {
            if (_storeCommand == null)
            {
                return;
            }

            _removedComponents.Clear();
            _storeCommand.RedoExecute();
            RemoveComponents(_storeCommand.ReactionArea);
        }
    }
}
