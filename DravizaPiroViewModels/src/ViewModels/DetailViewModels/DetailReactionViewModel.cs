/*
 * Drives the reaction detail pane: it works out which reaction to show from the controller's
 * selection, maps each property edit to its own undoable command, and keeps two row lists in step
 * with the model. Every getter goes through Item, which reads the selection anew. After a data
 * change, Refresh rebuilds the component and position rows before asking the view to reread all
 * values. Name edits are checked by the reaction validator first; a rejected name leaves the model
 * untouched and causes a refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected reaction (or the reaction of the selected reaction well): its name and
    /// settings (ReactionUpdateCommand; a name the validator rejects is refused), how often it is
    /// repeated, whether its positions are ordered by hand, its components, which are added and
    /// removed here, and its positions. The sources of the components selected in the list are
    /// highlighted.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailReactionViewModel : DetailItemViewModel<ReactionDefinition>
    {
        /// <summary>
        /// The same collection serves for the pane's whole life: Refresh clears and refills it
        /// rather than replacing it, so bindings to ComponentsList stay valid.
        /// </summary>
        private readonly ObservableCollection<DetailReactionComponentViewModel> _componentsList = new ObservableCollection<DetailReactionComponentViewModel>();
        private readonly ObservableCollection<DetailReactionListItemViewModel> _positionsList = new ObservableCollection<DetailReactionListItemViewModel>();

        [ImportingConstructor]
        public DetailReactionViewModel(IDetailReactionView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            SelectionChangedCommand = new SelectionChangedApplicationCommand(applicationController);
            AddComponentCommand = new ReactionComponentAddAppCmd(applicationController);
            // CanExecute is true only while some row is selected, which is what lets
            // RemoveComponent call First without an empty check.
            RemoveComponentCommand = new DelegateCommand(RemoveComponent, () => _componentsList.Any(component => component.IsSelected));
        }

        protected override ReactionDefinition Item
        {
            get
            {
                ReactionContent content = Selected<ReactionContent>();
                // A directly selected reaction wins. Otherwise the definition of a selected
                // reaction content is used, and the result is null when neither is selected, for
                // example when nothing is selected at all.
                return Selected<ReactionDefinition>() ?? (content == null ? null : content.Definition);
            }
        }

        public ICommand SelectionChangedCommand { get; private set; }

        public ICommand AddComponentCommand { get; private set; }

        /// <summary>
        /// Removes the first selected component.
        /// </summary>
        public ICommand RemoveComponentCommand { get; private set; }

        public ObservableCollection<DetailReactionComponentViewModel> ComponentsList
        {
            get { return _componentsList; }
        }

        public ObservableCollection<DetailReactionListItemViewModel> PositionsList
        {
            get { return _positionsList; }
        }

        /// <summary>
        /// What a component may take its fluid from.
        /// </summary>
        public IEnumerable<ITransportSource> Sources
        {
            get
            {
                // Assumes the reaction's content area is a ReactionArea. Reaction sources come
                // before sample sources, and ToList fixes the combined list at the moment of the
                // read.
                var area = (ReactionArea)Item.ContentArea;
                return area.ReactionSources.Concat(area.SampleSources).ToList();
            }
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set
            {
                // IsRefused shows the warning and refreshes, so the view drops the typed name and
                // rereads the model's unchanged one.
                if (!IsRefused(GetValidator<ReactionDefinition>().ValidateName(value, Item)))
                {
                    Update(reaction => reaction.DisplayName = value);
                }
            }
        }

        public bool ShouldAllowMixDispensationWithoutSamples
        {
            get { return Item.ShouldAllowMixDispensationWithoutSamples; }
            set { Update(reaction => reaction.ShouldAllowMixDispensationWithoutSamples = value); }
        }

        public int RepeatCount
        {
            get { return Item.RepeatCount; }
            set { Execute(new ReactionUpdateRepeatCountCommand(_applicationController, Item, value)); }
        }

        public bool IsManualOrientation
        {
            get { return Item.IsManualOrientation; }
            set
            {
                // Switching on and switching off are separate undoable commands rather than one
                // command with a flag.
                if (value)
                {
                    Execute(new ReactionSetManualOrientationCommand(Item, _applicationController));
                }
                else
                {
                    Execute(new ReactionClearManualOrientationCommand(Item, _applicationController));
                }
            }
        }

        /// <summary>
        /// A sticky (fixed) reaction keeps its positions.
        /// </summary>
        public bool IsSticky
        {
            get { return Item.IsSticky; }
        }

        public int Volume
        {
            get { return Item.Volume; }
        }

        public void HighlightItems()
        {
            // A source that is not a ModelBase turns into null here, and Highlight drops nulls, so
            // such rows add nothing to the highlight.
            Highlight(_componentsList.Where(component => component.IsSelected).Select(component => component.Source as ModelBase));
        }

        protected override void Refresh()
        {
            if (Item != null)
            {
                // Refill keeps a row selected when its component was selected before, because it
                // matches on the wrapped object, not on the row instance.
                Refill(_componentsList, Item.Components.OfType<ReactionComponent>().Select(component => new DetailReactionComponentViewModel(component, _applicationController)));
                PositionListItemViewModel.Refill(_positionsList, Item.Positions, position => new DetailReactionListItemViewModel(position));
            }
            // Runs after the lists are refilled, so the view rereads values with the new rows in
            // place; with no reaction selected, the old rows stay as they were.
            base.Refresh();
        }

        private void Update(Action<ReactionDefinition> change)
        {
            // The snapshot is taken before change mutates Item; the command then receives it
            // together with the already changed reaction.
            var before = new ReactionDataStore(Item);
            change(Item);
            Execute(new ReactionUpdateCommand(before, Item, _applicationController));
        }

        private void RemoveComponent()
        {
            DetailReactionComponentViewModel component = _componentsList.First(row => row.IsSelected);
            Execute(new ReactionComponentRemoveCommand(_applicationController, component.ReactionComponent, this));
        }
    }

    /// <summary>
    /// A row of a reaction's positions.
    /// </summary>
    public class DetailReactionListItemViewModel : PositionListItemViewModel
    {
        public DetailReactionListItemViewModel(Position position)
            : base(position)
        {
        }
    }
}
